/*
 * Declares the dispatch interface for an MSHTML element collection. Items can be reached by name
 * or index and filtered by tag. foreach works because the runtime maps IEnumerable.GetEnumerator
 * to the DISPID_NEWENUM (-4) member.
 */
namespace WeldaVio.mshtml
{   
    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable), Guid("3050F21F-98B5-11CF-BB82-00AA00BDCE0B"), DefaultMember("item")]
    public interface IHTMLElementCollection : IEnumerable
    {
        [DispId(1501)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string toString(); 

        /// <summary>
        /// name and index go out as VARIANTs. item has DispId 0, the default member, and its
        /// IDispatch result must be cast by the caller.
        /// </summary>
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object item(
            [MarshalAs(UnmanagedType.Struct)] object name, 
            [MarshalAs(UnmanagedType.Struct)] object index);

        [DispId(1502)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object tags(
            [MarshalAs(UnmanagedType.Struct)] object tagName);

        [DispId(-4)]
        object _newEnum { [DispId(-4)][return: MarshalAs(UnmanagedType.IUnknown)] get; }

        [DispId(1500)]
        int length { [DispId(1500)] get; [DispId(1500)] set; }
    }
}
