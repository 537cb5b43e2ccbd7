using System.Windows;
using System.Windows.Threading;
using WeldaVio.PDFReader.PDFXC;

namespace WeldaVio.PDFReader
{
    /// <summary>
    /// The program's one PDF reader window: opened on demand, given the documents to show, and
    /// closed when the program ends. Callable from any thread: the window's work runs on the
    /// application's dispatcher, whose thread owns the window.
    /// </summary>
    public static class PDFReaderInstanceManager
    {
        private static WeldaVioService _service;
        private static PDFReaderWindow _window;

        private static Dispatcher Dispatcher
        {
            get { return Application.Current.Dispatcher; }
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

        /// <summary>Closes the reader without asking and shuts the editor SDK down.</summary>
        public static void Close()
        {
            Dispatcher.Invoke(() =>
            {
                bool started = _window != null;
                CloseReaders(false);
                if (started)
                    SDKWrapper.FinalizeSDK();
            });
        }
    }
}
