namespace WeldaVio.mshtml
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// A rectangle of an element's layout.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("3050F4A3-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLRect
    {
    }
}
