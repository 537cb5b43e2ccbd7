/*
 * Declares the dispatch interface for an MSHTML filter collection. It has a count, indexed lookup
 * through DispId 0, and foreach through the DISPID_NEWENUM member.
 */
namespace WeldaVio.mshtml
{
    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Runtime.InteropServices;

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), DefaultMember("item"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable), Guid("3050F3EE-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLFiltersCollection : IEnumerable
    {
        /// <summary>
        /// pvarIndex is [In] ref, so the index must sit in a variable, for example object i = 0;
        /// item(ref i). It is sent as a VARIANT pointer and is not written back.
        /// </summary>
        [DispId(0)]
        object item([In] ref object pvarIndex);

        [DispId(-4)]
        object _newEnum { [DispId(-4)][return: MarshalAs(UnmanagedType.IUnknown)] get; }

        [DispId(1001)]
        int length { [DispId(1001)] get; }
    }
    
}
