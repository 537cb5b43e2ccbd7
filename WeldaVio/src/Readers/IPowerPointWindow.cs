using System.Runtime.InteropServices;

namespace WeldaVio.Readers
{
    /// <summary>
    /// The PowerPoint document window as IDispatch; its members are reached late bound.
    /// </summary>
    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPowerPointWindow
    {
    }
}
