/*
 * Declares the dispatch interface for an HTML form. submit and reset act on the form. item and
 * tags reach its controls by name, index or tag. The properties hold action, encoding, method,
 * target, name and the submit and reset handler slots. Because it extends IEnumerable, foreach
 * uses its DISPID_NEWENUM member.
 */
namespace WeldaVio.mshtml
{
    using System;
    using System.Collections;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    [ComImport, Guid("3050F1F7-98B5-11CF-BB82-00AA00BDCE0B"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable), DefaultMember("item"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLFormElement : IEnumerable
    {      
        [DispId(1009)]
        void submit();
        [DispId(1010)]
        void reset();
        /// <summary>
        /// item and tags use the same DispIds (0 and 1502) and the same VARIANT arguments as on
        /// IHTMLElementCollection.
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

        [DispId(1001)]
        string action { [DispId(1001)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1001)] set; }
        /// <summary>
        /// dir shares its DispId with IHTMLElement2.dir, and name shares its DispId with
        /// IHTMLImgElement.name. The number, not the C# name, decides which property is reached.
        /// </summary>
        [DispId(-2147412995)]
        string dir { [DispId(-2147412995)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(-2147412995)] set; }
        /// <summary>
        /// elements is a bare IDispatch. Casting it, for example to IHTMLElementCollection,
        /// succeeds only if the object answers QueryInterface for that interface.
        /// </summary>
        [DispId(1005)]
        object elements { [DispId(1005)][return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(1003)]
        string encoding { [DispId(1003)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1003)] set; }        
        [DispId(-4)]
        object _newEnum { [DispId(-4)][return: MarshalAs(UnmanagedType.IUnknown)] get; }
        /// <summary>
        /// length has both a getter and a setter and uses DispId 1500, the same as the collection's
        /// length.
        /// </summary>
        [DispId(1500)]
        int length { [DispId(1500)] get; [DispId(1500)] set; }
        [DispId(1004)]
        string method { [DispId(1004)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1004)] set; }
        [DispId(-2147418112)]
        string name { [DispId(-2147418112)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(-2147418112)] set; }       
        [DispId(-2147412100)]
        object onreset { [DispId(-2147412100)] get; [DispId(-2147412100)] set; }
        [DispId(-2147412101)]
        object onsubmit { [DispId(-2147412101)] get; [DispId(-2147412101)] set; }
        [DispId(1006)]
        string target {  [DispId(1006)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1006)] set; }
    }
}
