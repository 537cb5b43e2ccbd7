namespace WeldaVio.mshtml
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The page's document; the reader reads its members by name through BindingWrapper.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
    public interface IHTMLDocument2
    {
    }
}
