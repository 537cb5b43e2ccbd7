/*
 * Declares the dispatch interface used to construct images. create is the default member at DispId
 * 0 and returns an IHTMLImgElement. width and height go out as VARIANTs, so boxed ints can be
 * passed.
 */
namespace WeldaVio.mshtml
{
	using System.Diagnostics.CodeAnalysis;
	using System.Reflection;
	using System.Runtime.InteropServices;

	[ComImport, GuidAttribute("3050F38E-98B5-11CF-BB82-00AA00BDCE0B"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable), DefaultMember("create"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLImageElementFactory
    {
        [DispId(0)]
        IHTMLImgElement create(
            [MarshalAs(UnmanagedType.Struct)] object width, 
            [MarshalAs(UnmanagedType.Struct)] object height);
    }
}
