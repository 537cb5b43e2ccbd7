namespace WeldaVio.mshtml
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// An element of the page; its members are reached late bound.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLElement
    {
        [DispId(-2147417085)]
        string innerText { [DispId(-2147417085)] get; [DispId(-2147417085)] set; }
    }
}
