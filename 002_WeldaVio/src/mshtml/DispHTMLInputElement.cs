namespace WeldaVio.mshtml
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// An element read as an input element (dispatch interface).
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("3050F57D-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface DispHTMLInputElement
    {
        [DispId(-2147417085)]
        string innerText { [DispId(-2147417085)] get; [DispId(-2147417085)] set; }
    }
}
