using System;
using System.Threading;
using System.Windows.Forms;
using WeldaVio.Interop;

namespace WeldaVio.Helpers
{
    /// <summary>
    /// Reads text from other programs by copying it to the clipboard; the user's clipboard text is
    /// put back afterwards.
    /// </summary>
    public static class ClipboardHelper
    {
        /// <summary>
        /// The selected text of the window, or null when nothing was copied.
        /// </summary>
        public static string CopySelected(IntPtr hWnd)
        {
            WinApi.SetForegroundWindow(hWnd);
            return Copy("^c");
        }

        /// <summary>
        /// All text of the foreground window, or null when nothing was copied.
        /// </summary>
        public static string CopyAll()
        {
            return Copy("^a^c");
        }

        private static string Copy(string keys)
        {
            string text = null;
            // The clipboard needs a single-threaded apartment.
            var thread = new Thread(() =>
            {
                string previous = Clipboard.ContainsText() ? Clipboard.GetText() : null;
                Clipboard.Clear();
                SendKeys.SendWait(keys);
                Thread.Sleep(100);
                if (Clipboard.ContainsText())
                    text = Clipboard.GetText();
                if (previous != null)
                    Clipboard.SetText(previous);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return text;
        }
    }
}
