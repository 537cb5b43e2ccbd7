namespace WeldaVio.mshtml
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The computed style of an element.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("3050F3DB-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLCurrentStyle
    {
    }
}
