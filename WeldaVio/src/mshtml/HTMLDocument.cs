namespace WeldaVio.mshtml
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The document shown by the embedded browser (dispatch interface of the document).
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("3050F55F-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface HTMLDocument
    {
        [DispId(1075)]
        IHTMLElement documentElement { [DispId(1075)] get; }

        [DispId(1025)]
        string url { [DispId(1025)] get; [DispId(1025)] set; }
    }
}
