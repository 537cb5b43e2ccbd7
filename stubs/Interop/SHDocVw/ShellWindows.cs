// Stand-in for the Internet Explorer shell automation library (SHDocVw), a Windows COM library.
// The stand-in lists no open browser windows.
using System.Collections;

namespace SHDocVw
{
    public interface ShellWindows : IEnumerable
    {
    }

    public class ShellWindowsClass : ShellWindows
    {
        public IEnumerator GetEnumerator()
        {
            return new object[0].GetEnumerator();
        }
    }

    public interface IWebBrowser2
    {
        object Document { get; }
    }
}
