namespace WeldaVio.mshtml
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// An element of the page; its members are reached late bound.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLElement
    {
    }
}
