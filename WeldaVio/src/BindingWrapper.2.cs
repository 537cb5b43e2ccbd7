/*
 * Reads members, sets members and calls methods on an object by name at run time through
 * Type.InvokeMember. Each helper packs its arguments into an object array and returns the call's
 * result. The GetProperty helpers combine method, field and property flags, so any of those kinds
 * can match the name.
 */
using System.Reflection;

namespace WeldaVio
{
    static class BindingWrapper
    {
        /// <summary>
        /// Both the property and field setter flags are given, so sProperty may name either a
        /// writable property or a field; the value is passed as a one-element argument array.
        /// </summary>
        internal static void SetProperty(object obj, string sProperty, object oValue)
        {
			object[] oValueAsArray = { oValue };
            obj.GetType().InvokeMember(
				sProperty,
				BindingFlags.SetProperty | BindingFlags.SetField,
				null,
				obj,
				oValueAsArray);
        }

        internal static object GetProperty(object obj, string sProperty, object oValue)
        {
			object[] oValueAsArray = { oValue };
            object oReturn = obj.GetType().InvokeMember(
				sProperty,
				BindingFlags.InvokeMethod | BindingFlags.GetField | BindingFlags.GetProperty,
				null,
				obj,
				oValueAsArray);
			return oReturn;
        }
		
        /// <summary>
        /// Two arguments let this call a two-parameter method or read a two-index property by name.
        /// </summary>
        internal static object GetProperty(object obj, string sProperty, object oValue1, object oValue2)
        {
			object[] oValueAsArray = { oValue1, oValue2 };
            object oReturn = obj.GetType().InvokeMember(
				sProperty,
				BindingFlags.InvokeMethod | BindingFlags.GetField | BindingFlags.GetProperty,
				null,
				obj,
				oValueAsArray);
			return oReturn;
        }

        internal static object GetProperty(object obj, string sProperty)
        {
            object oReturn = obj.GetType().InvokeMember(
				sProperty,
				BindingFlags.InvokeMethod | BindingFlags.GetField | BindingFlags.GetProperty,
				null,
				obj,
				null);
            return oReturn;
        }
		
        /// <summary>
        /// The lookup uses the given type rather than obj.GetType(), and only public instance
        /// members are searched.
        /// </summary>
        internal static object GetProperty(System.Type type, object obj, string sProperty)
        {
            object oReturn = type.InvokeMember(
				sProperty,
				BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.GetProperty | BindingFlags.GetField,
				null,
				obj,
				null);
            return oReturn;
        }

        /// <summary>
        /// The count and runtime types of the elements in oParam decide which overload of sProperty
        /// is called.
        /// </summary>
        internal static object InvokeMethod(object obj, string sProperty, object[] oParam)
        {
            object oReturn = obj.GetType().InvokeMember(
				sProperty,
				BindingFlags.InvokeMethod ,
				null,
				obj,
				oParam);
            return oReturn;
        }

        internal static object InvokeMethod(object obj, string sProperty, object oValue)
        {
			object[] oValueAsArray = { oValue };
            object oReturn = obj.GetType().InvokeMember(
				sProperty,
				BindingFlags.InvokeMethod,
				null,
				obj,
				oValueAsArray);
            return oReturn;
        }
		
        internal static object InvokeMethod(System.Type type, object obj, string sProperty, object oValue)
        {
			object[] oValueAsArray = { oValue };
            object oReturn = type.InvokeMember(
				sProperty,
				BindingFlags.InvokeMethod,
				null,
				obj,
				oValueAsArray);
            return oReturn;
        }		

        /// <summary>
        /// InvokeMember copies ref and out argument values back into the array after the call, so
        /// element zero holds what the method wrote; the new object placed there first is only a
        /// placeholder.
        /// </summary>
        internal static void InvokeMethodReference(object obj, string sProperty, out object oValue)
        {
			object[] oValueAsArray = { new object() };
            obj.GetType().InvokeMember(
				sProperty,
				BindingFlags.InvokeMethod,
				null,
				obj,
				oValueAsArray);
			oValue = oValueAsArray[0];
        }
    }
}
