using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;
using WeldaVio.Helpers;
using WeldaVio.PDFReader.Dialogs;
using WeldaVio.PDFReader.Helpers;
using WeldaVio.PDFReader.OCR;
using WeldaVio.PDFReader.PDFXC;
using WeldaVio.PDFReader.Reader;
using WeldaVio.PDFReader.Resources;
using WeldaVio.PDFReader.Stamping;
using WeldaVio.Xaml.Elements;
using WeldaVio.Xaml.Elements.Dialogs;

namespace WeldaVio.PDFReader
{
    /// <summary>
    /// The PDF reader: a tab per open document, served to the program's readers through
    /// PDFReaderService for this window's handle.
    /// </summary>
    public partial class PDFReaderWindow : Window
    {
        /// <summary>
        /// One entry per open tab; a tab that is not in here makes the OCR and close paths throw
        /// KeyNotFoundException.
        /// </summary>
        private readonly WeldaVioService _service;
        private readonly PdfCallbacks _callbacks = new PdfCallbacks();
        private readonly Dictionary<PdfTabItem, PdfDocumentInformation> _documents = new Dictionary<PdfTabItem, PdfDocumentInformation>();
        private IntPtr _handle;

        public PDFReaderWindow(WeldaVioService service)
        {
            InitializeComponent();
            _service = service;
            Title = Translations.WeldaVio_PDF_reader;
            OpenButton.Content = Translations.Open;
            SaveButton.Content = Translations.Save;
            SaveAsButton.Content = Translations.Save_as;
            PrintButton.Content = Translations.Print;
            RotateButton.Content = Translations.Clockwise;
            AddNoteButton.Content = Translations.Add_note;
            OcrButton.Content = Translations.OCR;
            CloseDocumentButton.Content = Translations.Close_document;
            // A note that changes or loses focus is kept with its document and marks it modified.
            // Selecting a tab shows its notes, and leaving it hides them.
            _callbacks.StampViewUpdated += (sender, e) => KeepStampView(e.StampView);
            _callbacks.StampViewDeactivated += (sender, e) => KeepStampView((StampView)sender);
            _callbacks.DocumentSelected += (sender, e) => ShowStampViews(e.FilePath, true);
            _callbacks.DocumentUnSelected += (sender, e) => ShowStampViews(e.FilePath, false);
        }

        private PdfTabItem SelectedTab
        {
            get { return Tabs.SelectedItem as PdfTabItem; }
        }

        /// <summary>
        /// SourceInitialized is the first point where the window has a handle; _handle stays zero
        /// before it.
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            _handle = new WindowInteropHelper(this).Handle;
            PDFReaderService.CreateServer(_handle, Tabs);
        }

        /// <summary>
        /// A path that is already open selects its tab instead of opening it twice. Paths are
        /// compared as exact strings.
        /// </summary>
        public async void OpenDocument(string filePath, string password)
        {
            var open = Tabs.Items.OfType<PdfTabItem>().FirstOrDefault(t => t.DocumentPath == filePath);
            if (open != null)
            {
                Tabs.SetSelectedItem(open);
                return;
            }

            try
            {
                // Without a password, the wrapper asks through the dialog, and wasWrong is true on
                // a retry. A known password, as when reopening after OCR, is passed straight on.
                var docInfo = string.IsNullOrEmpty(password)
                    ? await SDKWrapper.CreateDocInfo(filePath, wasWrong => AskPassword(filePath, wasWrong), _handle, _callbacks)
                    : await SDKWrapper.CreateDocInfo(filePath, password, _handle, _callbacks);
                // A null result opens no tab and shows no error.
                if (docInfo == null)
                    return;
                var tab = new PdfTabItem(docInfo, _callbacks);
                _documents[tab] = docInfo;
                // The tab's own close button also offers to save.
                tab.CloseTab += (sender, e) => CloseDocument(tab, true);
                Tabs.Items.Add(tab);
                Tabs.SetSelectedItem(tab);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Opening " + filePath + " failed.");
                Dialogs.MessageBox.Show(this, Translations.Problem_with_the_pdf_document, Translations.Error);
            }
        }

        /// <summary>Asks for the password; null when the user gives up.</summary>
        private string AskPassword(string filePath, bool wasWrong)
        {
            var dialog = new PasswordDialog(filePath) { Owner = this, HasError = wasWrong };
            return dialog.ShowDialog() == true ? dialog.Password : null;
        }

        /// <summary>
        /// Closes every document; with askToSave, each modified one is offered for saving first.
        /// False when the user cancels, and the documents after it stay open.
        /// </summary>
        public bool CloseDocuments(bool askToSave)
        {
            // The list is copied, because closing a tab removes it from Tabs.Items during the
            // loop.
            foreach (var tab in Tabs.Items.OfType<PdfTabItem>().ToList())
            {
                if (!CloseDocument(tab, askToSave))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false, leaving the tab open, when the user cancels or saving fails. Any other
        /// answer closes the tab and drops the changes.
        /// </summary>
        private bool CloseDocument(PdfTabItem tab, bool askToSave)
        {
            if (askToSave && tab.IsModified)
            {
                var dialog = new SaveDialog { Owner = this, Title = Translations.Save_before_quit, DocumentName = Path.GetFileName(tab.DocumentPath), AllowCancel = true };
                dialog.ShowDialog();
                if (dialog.SaveState == SaveStates.Cancel)
                    return false;
                if (dialog.SaveState == SaveStates.Save && !Save(tab.DocumentPath))
                    return false;
            }

            tab.Close();
            // The document's notes close with it.
            foreach (var stampView in _documents[tab].DocumentStampViews.ToList())
                stampView.Close();
            _documents.Remove(tab);
            Tabs.Items.Remove(tab);
            // The last remaining tab is selected, or none if no tab is left.
            Tabs.SetSelectedItem(Tabs.Items.OfType<PdfTabItem>().LastOrDefault());
            return true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The window stays open if any document is kept. The server is closed only when the
            // window really closes.
            e.Cancel = !CloseDocuments(true);
            if (!e.Cancel)
                PDFReaderService.CloseServer(_handle);
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = Translations.PDF_files + "|*.pdf" };
            if (dialog.ShowDialog(this) == true)
                OpenDocument(dialog.FileName, null);
        }

        /// <summary>
        /// Saves the document; false, with the reason shown, when the editor refuses or the
        /// document is not found.
        /// </summary>
        private bool Save(string filePath, string newPath = "")
        {
            try
            {
                SDKWrapper.Save(filePath, newPath);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Saving " + filePath + " failed.");
                // Every failure shows the same message.
                Dialogs.MessageBox.Show(this, Translations.Cannot_save_no_permission_or_file_in_use, Translations.Error);
                return false;
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedTab != null)
                Save(SelectedTab.DocumentPath);
        }

        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedTab == null)
                return;
            var dialog = new SaveFileDialog { Filter = Translations.PDF_files + "|*.pdf", FileName = Path.GetFileName(SelectedTab.DocumentPath) };
            if (dialog.ShowDialog(this) == true)
                Save(SelectedTab.DocumentPath, dialog.FileName);
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedTab != null)
                SDKWrapper.ExecuteCmd(SelectedTab.DocumentRenderer.Document, Commands.Print);
        }

        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedTab != null)
                SDKWrapper.ZoomIn(SelectedTab.DocumentRenderer.Document);
        }

        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedTab != null)
                SDKWrapper.ZoomOut(SelectedTab.DocumentRenderer.Document);
        }

        private void Rotate_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedTab == null)
                return;
            try
            {
                // Only PDFXCException is handled here; other exceptions propagate.
                SDKWrapper.RotateCurrentPage(SelectedTab.DocumentRenderer.Document, RotateDirection.Clockwise);
            }
            catch (PDFXCException ex)
            {
                Logger.LogException(ex, "Rotating failed.");
                Dialogs.MessageBox.Show(this, Translations.Unexpected_error, Translations.Error);
            }
        }

        /// <summary>A text note on the current page, edited in a stamp view.</summary>
        private void AddNote_Click(object sender, RoutedEventArgs e)
        {
            var tab = SelectedTab;
            if (tab == null)
                return;
            // CurrentPageNumber is 0-based and Stamp.Page is 1-based: current page 0 gives Page 1.
            var stamp = new Stamp { Text = "", Page = SDKWrapper.CurrentPageNumber(tab.DocumentPath) + 1, X = 72, Y = 72, Width = 200, Height = 40, FontSize = 12 };
            var stampView = new StampView(tab.DocumentPath, _callbacks, stamp, SDKWrapper.PagesView(tab.DocumentPath)) { Owner = this };
            // This call takes the 0-based page index again.
            stampView.Bounds = SDKWrapper.GetScreenPageViewBounds(tab.DocumentPath, stamp.Page - 1);
            stampView.Show();
            stampView.FocusContent();
        }

        /// <summary>
        /// A note that changed is kept with its document, its page counts as changed and the
        /// document as modified, so closing offers to save it.
        /// </summary>
        private void KeepStampView(StampView stampView)
        {
            var docInfo = _documents.Values.FirstOrDefault(d => d.FilePath == stampView.FilePath);
            if (docInfo == null)
                return;
            // The Contains check keeps a note that is updated repeatedly from being listed twice.
            if (!docInfo.DocumentStampViews.Contains(stampView))
                docInfo.DocumentStampViews.Add(stampView);
            docInfo.ModifiedStampPages.Add(stampView.Stamp.Page);
            _callbacks.OnDocumentModified(new DocumentModifiedEventArgs(stampView.FilePath, true));
        }

        /// <summary>A document's notes are on screen only while its tab is selected.</summary>
        private void ShowStampViews(string filePath, bool show)
        {
            var docInfo = _documents.Values.FirstOrDefault(d => d.FilePath == filePath);
            if (docInfo == null)
                return;
            foreach (var stampView in docInfo.DocumentStampViews)
            {
                if (show)
                    stampView.Show();
                else
                    stampView.Hide();
            }
        }

        private async void Ocr_Click(object sender, RoutedEventArgs e)
        {
            var tab = SelectedTab;
            if (tab == null)
                return;
            // The document info is taken now, because the tab is removed by CloseDocument before
            // the result is copied.
            var docInfo = _documents[tab];
            int pageCount = SDKWrapper.TotalPages(tab.DocumentPath);
            var dialog = new OcrDialog(_service, Path.GetFileName(tab.DocumentPath), pageCount) { Owner = this };
            if (dialog.ShowDialog() != true)
                return;

            HashSet<int> pages;
            // Pages are 1-based. All with 5 pages gives {1..5}; a range with FromPage 3 and ToPage
            // 5 gives {3, 4, 5}.
            if (dialog.PageRangeType == PageRangeType.All)
                pages = new HashSet<int>(Enumerable.Range(1, pageCount));
            else if (dialog.PageRangeType == PageRangeType.Current)
                pages = new HashSet<int> { SDKWrapper.CurrentPageNumber(tab.DocumentPath) + 1 };
            else
                pages = new HashSet<int>(Enumerable.Range(dialog.FromPage, dialog.ToPage - dialog.FromPage + 1));

            var worker = new OcrWorker(_service, docInfo);
            var progress = new OcrProgressDialog(Path.GetFileName(tab.DocumentPath)) { Owner = this };
            // Posted to the dispatcher, so the dialog is updated on the UI thread whichever thread
            // raises the event.
            worker.ProgressChanged += (s, args) => Dispatcher.BeginInvoke(new Action(() => progress.UpdateProgress(args.OcrStatus.ToString(), args.ProgressValue)));
            // Closing the progress while the run goes on cancels it.
            bool running = true;
            progress.Closed += (s, args) =>
            {
                if (running)
                    worker.CancelOcr();
                running = false;
            };
            // running is cleared before Close, so the Closed handler does not cancel a run that
            // has ended.
            void EndProgress()
            {
                if (running)
                {
                    running = false;
                    progress.Close();
                }
            }
            progress.Show();
            // The result replaces the document once it is closed, and is opened in its place.
            string result = Path.GetTempFileName();
            try
            {
                await worker.RunOcr(result, dialog.OcrLanguage, pages);
                EndProgress();
                // The result is used only when OCR is Done and the tab actually closes. Closing
                // first releases the document before its file is overwritten. If the user cancels
                // the close, the result is discarded.
                if (worker.OcrStatus == OcrStatus.Done && CloseDocument(tab, true))
                {
                    File.Copy(result, docInfo.FilePath, true);
                    // The stored password is reused so the user is not asked again.
                    OpenDocument(docInfo.FilePath, docInfo.Password);
                }
            }
            catch (Exception ex)
            {
                EndProgress();
                Logger.LogException(ex, "OCR failed.");
                Dialogs.MessageBox.Show(this, string.Format(Translations.Unexpected_error_with_code, ex.Message), Translations.Error);
            }
            // The temporary file is deleted after both success and failure.
            File.Delete(result);
        }

        private void CloseDocument_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedTab != null)
                CloseDocument(SelectedTab, true);
        }
    }
}
