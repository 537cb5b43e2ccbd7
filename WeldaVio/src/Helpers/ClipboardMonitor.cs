/*
 * Watches the system clipboard by joining the Win32 clipboard viewer chain with a hidden form that
 * runs its own message loop on a background STA thread. Each clipboard change reaches WndProc,
 * which reads the data object, raises ClipboardChanged on that thread and forwards the message to
 * the next viewer. Close asks the form's thread to close the form, which leaves the chain, then
 * shuts the thread down.
 */
using WeldaVio.Helpers;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace WeldaVio.Helpers
{
    public class ClipboardMonitor
    {
        private class ClipboardForm : Form
        {
            [DllImport("User32.dll", CharSet = CharSet.Auto)]
            public static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);

            const int WM_DRAWCLIPBOARD = 0x308;
            const int WM_CHANGECBCHAIN = 0x030D;

            [DllImport("User32.dll", CharSet = CharSet.Auto)]
            public static extern bool ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);

            [DllImport("user32.dll", CharSet = CharSet.Auto)]
            public static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);

            private ClipboardMonitor _clipboardMonitor;
            private IntPtr _nextClipboardViewerWindow;

            public ClipboardForm(ClipboardMonitor clipboardMonitor)
            {
                _clipboardMonitor = clipboardMonitor;
                // Reading Handle creates the window, so the form joins the chain at construction;
                // the returned handle is the next viewer that messages must be passed on to.
                _nextClipboardViewerWindow = SetClipboardViewer(this.Handle);
            }

            protected override void SetVisibleCore(bool value)
            {
                // Always hidden, even when Application.Run shows the form.
                base.SetVisibleCore(false);
            }

            protected override void OnClosing(CancelEventArgs e)
            {
                ChangeClipboardChain(this.Handle, _nextClipboardViewerWindow);
                base.OnClosing(e);
            }

            protected override void WndProc(ref Message m)
            {
                switch (m.Msg)
                {
                    case WM_DRAWCLIPBOARD:
                        try
                        {
                            var data = Clipboard.GetDataObject();
                            // Any failure, including raising the event with no subscriber, is
                            // swallowed so that the forwarding below still happens.
                            _clipboardMonitor.ClipboardChanged(data);
                        }
                        catch (Exception) { } // Make sure, that no exception causes a crash or is sent further
                        SendMessage(_nextClipboardViewerWindow, m.Msg, m.WParam, m.LParam);
                        break;
                    // Another viewer is leaving the chain: if it is our successor, its own
                    // successor in LParam takes its place, otherwise the message is passed along.
                    case WM_CHANGECBCHAIN:
                        if (m.WParam == _nextClipboardViewerWindow)
                            _nextClipboardViewerWindow = m.LParam;
                        else
                            SendMessage(_nextClipboardViewerWindow, m.Msg, m.WParam, m.LParam);
                        break;
                    default:
                        base.WndProc(ref m);
                        break;
                }
            }
        }

        private ClipboardForm _form;
        private Thread _monitorThread;

        public delegate void OnClipboardChangedEventHandler(IDataObject data);
        public event OnClipboardChangedEventHandler ClipboardChanged;

        public ClipboardMonitor()
        {
            _monitorThread = ThreadFactory.StartNewBackground("ClipboardMonitor", () =>
            {
                _form = new ClipboardForm(this);
                System.Windows.Forms.Application.Run(_form);
            }, ApartmentState.STA);
        }

        public void Close()
        {
            // _form is null until the monitor thread creates it, and then nothing is closed here;
            // Invoke runs Close on the form's own thread.
            _form?.Invoke(new Action(() => _form.Close()));
            _monitorThread.Shutdown();
        }
    }
}
