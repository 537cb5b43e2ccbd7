using System.Threading;
using System.Windows;
using System.Windows.Threading;
using WeldaVio.Helpers;
using WeldaVio.PDFReader.PDFXC;

namespace WeldaVio.PDFReader
{
    /// <summary>
    /// The program's one PDF reader window: opened on demand, given the documents to show, and
    /// closed when the program ends. Callable from any thread: the window lives on a thread of
    /// its own, started when the reader is first opened, so that a caller blocked on the
    /// program's thread does not stop the reader answering its pipe.
    /// </summary>
    public static class PDFReaderInstanceManager
    {
        private static readonly object SyncRoot = new object();
        private static WeldaVioService _service;
        private static PDFReaderWindow _window;
        private static Thread _thread;

        /// <summary>The reader thread's dispatcher; the thread starts on first use.</summary>
        private static Dispatcher Dispatcher
        {
            get
            {
                lock (SyncRoot)
                {
                    if (_thread == null)
                        _thread = ThreadFactory.StartNewWithDispatcherBackground("PDFReaderWindow", null, ApartmentState.STA);
                    return Dispatcher.FromThread(_thread);
                }
            }
        }

        public static void SetWeldaVioService(WeldaVioService service)
        {
            _service = service;
        }

        /// <summary>Creates the reader window if there is none; show brings it to the front.</summary>
        public static void OpenPDFReader(bool show)
        {
            Dispatcher.Invoke(() => OpenWindow(show));
        }

        private static void OpenWindow(bool show)
        {
            if (_window == null)
            {
                _window = new PDFReaderWindow(_service);
                _window.Closed += (sender, e) => _window = null;
            }

            if (show)
            {
                _window.Show();
                if (_window.WindowState == WindowState.Minimized)
                    _window.WindowState = WindowState.Normal;
                _window.Activate();
            }
        }

        public static void OpenDocument(string path, string password)
        {
            Dispatcher.Invoke(() =>
            {
                OpenWindow(true);
                _window.OpenDocument(path, password);
            });
        }

        /// <summary>
        /// Closes the reader and its documents; with askToSave the user may save modified ones.
        /// False when the user keeps the reader open.
        /// </summary>
        public static bool CloseReaders(bool askToSave)
        {
            if (_thread == null)
                return true;
            return Dispatcher.Invoke(() =>
            {
                if (_window == null)
                    return true;
                if (!_window.CloseDocuments(askToSave))
                    return false;
                _window.Close();
                return true;
            });
        }

        /// <summary>
        /// Closes the reader without asking, shuts the editor SDK down when the reader was started
        /// during the run, and ends the reader's thread.
        /// </summary>
        public static void Close()
        {
            if (_thread == null)
                return;
            Dispatcher.Invoke(() =>
            {
                CloseReaders(false);
                SDKWrapper.FinalizeSDK();
            });
            _thread.Shutdown();
        }
    }
}
