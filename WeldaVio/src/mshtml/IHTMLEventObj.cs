/*
 * Declares the dispatch interface for an MSHTML event object. It reports modifier keys, the
 * button, pointer coordinates in several spaces, the source, from and to elements, and the event
 * type. Only cancelBubble, keyCode and returnValue are writable.
 */
namespace WeldaVio.mshtml
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    [ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("3050F32D-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLEventObj
    {        
        [DispId(1002)]
        bool altKey { [DispId(1002)][return: MarshalAs(UnmanagedType.VariantBool)] get; }
        [DispId(1012)]
        int button { [DispId(1012)] get; }
        /// <summary>
        /// Setting cancelBubble to true sends VARIANT_BOOL -1.
        /// </summary>
        [DispId(1008)]
        bool cancelBubble { [DispId(1008)][return: MarshalAs(UnmanagedType.VariantBool)] get; [DispId(1008)] set; }
        /// <summary>
        /// clientX/Y, offsetX/Y, screenX/Y and x/y are separate ints with their own DispIds. Read
        /// the pair for the coordinate space you need; one pair cannot stand in for another.
        /// </summary>
        [DispId(1020)]
        int clientX { [DispId(1020)] get; }
        [DispId(1021)]
        int clientY { [DispId(1021)] get; }
        [DispId(1003)]
        bool ctrlKey { [DispId(1003)][return: MarshalAs(UnmanagedType.VariantBool)] get; }
        [DispId(1009)]
        IHTMLElement fromElement { [DispId(1009)] get; }
        [DispId(1011)]
        int keyCode { [DispId(1011)] get; [DispId(1011)] set; }
        [DispId(1022)]
        int offsetX { [DispId(1022)] get; }
        [DispId(1023)]
        int offsetY { [DispId(1023)] get; }
        [DispId(1014)]
        string qualifier { [DispId(1014)][return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(1015)]
        int reason { [DispId(1015)] get; }
        /// <summary>
        /// returnValue travels as a VARIANT, so a boxed bool or other scalar can be assigned.
        /// </summary>
        [DispId(1007)]
        object returnValue { [DispId(1007)] get; [DispId(1007)] set; }
        [DispId(1024)]
        int screenX { [DispId(1024)] get; }
        [DispId(1025)]
        int screenY { [DispId(1025)] get; }
        [DispId(1004)]
        bool shiftKey { [DispId(1004)][return: MarshalAs(UnmanagedType.VariantBool)] get; }
        /// <summary>
        /// srcElement, fromElement and toElement come back typed as IHTMLElement. srcFilter comes
        /// back as a bare IDispatch.
        /// </summary>
        [DispId(1001)]
        IHTMLElement srcElement { [DispId(1001)] get; }
        [DispId(1026)]
        object srcFilter { [DispId(1026)][return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(1010)]
        IHTMLElement toElement { [DispId(1010)] get; }
        [DispId(1013)]
        string type { [DispId(1013)][return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(1005)]
        int x { [DispId(1005)] get; }
        [DispId(1006)]
        int y { [DispId(1006)] get; }
    }
    
}
