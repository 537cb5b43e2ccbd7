using System;

namespace WeldaVio
{
  /// <summary>
  /// Late-bound member access through Type.InvokeMember. Names resolve only at run time, so a wrong
  /// name fails only when called.
  /// </summary>
  static class BindingWrapper
  {
    /// <summary>
    /// Combining SetField and SetProperty lets one name target either a field or a property.
    /// </summary>
    internal static void SetProperty(object obj, string sProperty, object oValue)
    {
      object[] oParam = { oValue };
      obj.GetType().InvokeMember(sProperty, System.Reflection.BindingFlags.SetField | System.Reflection.BindingFlags.SetProperty, null, obj, oParam);
    }

    /// <summary>
    /// The extra value goes in as an argument, so this reaches methods or indexed properties that
    /// take one parameter.
    /// </summary>
    internal static object GetProperty(object obj, string sProperty, object oValue)
    {
      object[] oParam = { oValue };
      return obj.GetType().InvokeMember(sProperty, System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.GetProperty, null, obj, oParam);
    }

    internal static object GetProperty(object obj, string sProperty, object oValue1, object oValue2)
    {
      object[] oParam = { oValue1, oValue2 };
      return obj.GetType().InvokeMember(sProperty, System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.GetProperty, null, obj, oParam);
    }

    /// <summary>
    /// A null argument array means the member is read or called with no arguments.
    /// </summary>
    internal static object GetProperty(object obj, string sProperty)
    {
      return obj.GetType().InvokeMember(sProperty, System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.GetProperty, null, obj, null);
    }

    /// <summary>
    /// Looks up the member on the given type instead of the object's run-time type, limited to
    /// public instance members.
    /// </summary>
    internal static object GetProperty(Type type, object obj, string sProperty)
    {
      return type.InvokeMember(sProperty, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.GetProperty, null, obj, null);
    }

    internal static object InvokeMethod(object obj, string sProperty, params object[] oParam)
    {
      return obj.GetType().InvokeMember(sProperty, System.Reflection.BindingFlags.InvokeMethod, null, obj, oParam);
    }

    internal static object InvokeMethod(object obj, string sProperty, object oValue)
    {
      object[] oParam = { oValue };
      return obj.GetType().InvokeMember(sProperty, System.Reflection.BindingFlags.InvokeMethod, null, obj, oParam);
    }

    internal static object InvokeMethod(Type type, object obj, string sProperty, object oValue)
    {
      object[] oParam = { oValue };
      return type.InvokeMember(sProperty, System.Reflection.BindingFlags.InvokeMethod, null, obj, oParam);
    }

    /// <summary>
    /// InvokeMember writes by-ref results back into the argument array, so the output is read from
    /// oParam[0] after the call.
    /// </summary>
    internal static void InvokeMethodReference(object obj, string sProperty, out object oValue)
    {
      object[] oParam = { new object() };
      obj.GetType().InvokeMember(sProperty, System.Reflection.BindingFlags.InvokeMethod, null, obj, oParam);
      oValue = oParam[0];
    }
  }
}
