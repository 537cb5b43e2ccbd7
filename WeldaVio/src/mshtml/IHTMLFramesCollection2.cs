/*
 * Declares the dispatch interface for a frames collection, with a length and indexed lookup
 * through DispId 0. item takes its index by [In] ref, so pass it in a variable. Unlike the other
 * collections here, it does not extend IEnumerable.
 */
namespace WeldaVio.mshtml
{
	using System.Diagnostics.CodeAnalysis;
	using System.Reflection;
	using System.Runtime.InteropServices;

	[ComImport, DefaultMember("item"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), GuidAttribute("332C4426-26CB-11D0-B483-00C04FD90119"),TypeLibTypeAttribute(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IHTMLFramesCollection2
    {
        [DispId(0)]
        object item([In] ref object pvarIndex);

        [DispId(1001)]
        int length { [DispId(1001)] get; }
    }
}
