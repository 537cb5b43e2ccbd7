/*
 * Declares the dispatch interface for an image element. It covers source URLs, size and spacing,
 * image-map use, file details, load state, and the abort, error and load handler slots. Calls go
 * through IDispatch by DispId, so the names and order of members here do not change which property
 * is reached.
 */
namespace WeldaVio.mshtml
{
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.InteropServices;

	[ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable), GuidAttribute("3050F240-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLImgElement
    {
        [DispId(-2147418039)]
        string align { [DispId(-2147418039)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(-2147418039)] set; }     
        [DispId(1002)]
        string alt { [DispId(1002)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1002)] set; }        
        /// <summary>
        /// border and loop are typed object and marshaled as VARIANTs, so each can hold a number or
        /// a string. The other properties use fixed int or BSTR types.
        /// </summary>
        [DispId(1004)]
        object border { [DispId(1004)] get; [DispId(1004)] set; }
        /// <summary>
        /// complete is a read-only VARIANT_BOOL.
        /// </summary>
        [DispId(1010)]
        bool complete { [DispId(1010)][return: MarshalAs(UnmanagedType.VariantBool)] get; }
        [DispId(1009)]
        string dynsrc { [DispId(1009)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1009)] set; }     
        /// <summary>
        /// fileCreatedDate, fileModifiedDate, fileSize and fileUpdatedDate are read-only and come
        /// back as strings, so fileSize must be parsed before any arithmetic.
        /// </summary>
        [DispId(2012)]
        string fileCreatedDate { [DispId(2012)][return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(2013)]
        string fileModifiedDate { [DispId(2013)][return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(2011)]
        string fileSize { [DispId(2011)][return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(2014)]
        string fileUpdatedDate { [DispId(2014)][return: MarshalAs(UnmanagedType.BStr)] get; }
        /// <summary>
        /// height and width are ints here, unlike the VARIANT width and height taken by
        /// IHTMLImageElementFactory.create.
        /// </summary>
        [DispId(-2147418106)]
        int height { [DispId(-2147418106)] get; [DispId(-2147418106)] set; }      
        /// <summary>
        /// href, mimeType, nameProp and protocol have only getters.
        /// </summary>
        [DispId(2016)]
        string href { [DispId(2016)][return: MarshalAs(UnmanagedType.BStr)] get; }       
        [DispId(1006)]
        int hspace { [DispId(1006)] get; [DispId(1006)] set; }
        /// <summary>
        /// isMap goes in both directions as VARIANT_BOOL.
        /// </summary>
        [DispId(2002)]
        bool isMap { [DispId(2002)][return: MarshalAs(UnmanagedType.VariantBool)] get; [DispId(2002)] set; }

        [DispId(1011)]
        object loop { [DispId(1011)] get; [DispId(1011)] set; } 
        [DispId(1007)]
        string lowsrc { [DispId(1007)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1007)] set; }
        [DispId(2010)]
        string mimeType { [DispId(2010)][return: MarshalAs(UnmanagedType.BStr)] get; }        
        [DispId(-2147418112)]
        string name { [DispId(-2147418112)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(-2147418112)] set; }
        [DispId(2017)]
        string nameProp { [DispId(2017)][return: MarshalAs(UnmanagedType.BStr)] get; }        
        [DispId(-2147412084)]
        object onabort { [DispId(-2147412084)] get; [DispId(-2147412084)] set; }
        [DispId(-2147412083)]
        object onerror { [DispId(-2147412083)] get; [DispId(-2147412083)] set; }
        [DispId(-2147412080)]
        object onload { [DispId(-2147412080)] get; [DispId(-2147412080)] set; }      
        [DispId(2015)]
        string protocol { [DispId(2015)][return: MarshalAs(UnmanagedType.BStr)] get; }
        /// <summary>
        /// readyState is a BSTR here, while IHTMLElement2 declares the same DispId as object. Each
        /// interface marshals the value its own way.
        /// </summary>
        [DispId(-2147412996)]
        string readyState { [DispId(-2147412996)][return: MarshalAs(UnmanagedType.BStr)] get; }        
        [DispId(1003)]
        string src { [DispId(1003)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1003)] set; }
        /// <summary>
        /// Start keeps its capital letter. Binding uses DispId 1013, so the casing has no effect on
        /// the call.
        /// </summary>
        [DispId(1013)]
        string Start { [DispId(1013)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1013)] set; }        
        [DispId(2008)]
        string useMap { [DispId(2008)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(2008)] set; } 
        [DispId(1008)]
        string vrml { [DispId(1008)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1008)] set; }      
        [DispId(1005)]
        int vspace { [DispId(1005)] get; [DispId(1005)] set; }
        [DispId(-2147418107)]
        int width { [DispId(-2147418107)] get; [DispId(-2147418107)] set; }        
    }
}
