/*
 * Wraps one process-wide PDFXEdit SDK instance behind static methods for the document viewer. Type
 * initialization starts the SDK, fetches its extension interfaces, sets viewer preferences, fills
 * the nIDS command-ID table and loads the optimizer plugin, and every other member depends on that
 * state. Most public members come in pairs: a file-path overload finds the open document with
 * GetDocumentFromFilePath and delegates to the IPXV_Document overload. Edits are run as SDK
 * operations: CreateOp with an nIDS entry, then Params.Root "Input" and "Options" are filled, then
 * Do. Most failures are logged and rethrown as PDFXCException carrying FormatError's text, while a
 * few are only logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using WeldaVio.Helpers;
using WeldaVio.PDFReader.Helpers;
using PDFXEdit;
using Logger = WeldaVio.Helpers.Logger;

namespace WeldaVio.PDFReader.PDFXC
{
    public partial class SDKWrapper
    {
        /// <summary>
        /// Extension interfaces fetched once from PxvInst in InitializeSDK. FinalizeSDK sets them
        /// to null, so members that use them fail after shutdown.
        /// </summary>
        private static IPXS_Inst _pxsInst;
        private static IPXC_Inst _pxcInst;
        private static IUIX_Inst _uiInst;
        private static IAFS_Inst _fsInst;
        private static IAUX_Inst _auxInst;
        /// <summary>
        /// Numeric SDK IDs indexed by (int)IDS, filled by InitIDS. Entries for IDS names that start
        /// with an underscore hold 0.
        /// </summary>
        public static int[] nIDS;
        public static IPXV_Inst PxvInst { get; private set; }

        /// <summary>
        /// Set to true only while ReplacePage runs, and reset in its finally block, so it also
        /// returns to false after a failed import.
        /// </summary>
        public static bool IsWorking = false;

        /// <summary>
        /// FinalizeSDK sets this to null after shutdown, which makes any later FinalizeSDK call
        /// return at once.
        /// </summary>
        private static SDKWrapper _instance;
        private static readonly object SyncRoot = new object();

        // PDF-XChange Editor SDK license key bytes
        private static readonly byte[] _byteLicenseKey = new byte[0];
        /// <summary>
        /// Private, so the static constructor creates the only instance.
        /// </summary>
        private SDKWrapper() { }

        /// <summary>
        /// Runs once, before the first use of any static member, so the first call into the class
        /// starts the SDK. If InitializeSDK throws here, the runtime raises
        /// TypeInitializationException on this and every later access to the type.
        /// </summary>
        static SDKWrapper()
        {
            _instance = new SDKWrapper();
            InitializeSDK();
        }

        /// <summary>
        /// Order matters: Init must succeed before GetExtension, Settings and Str2ID can be used,
        /// and InitIDS must finish before any member indexes nIDS.
        /// </summary>
        private static void InitializeSDK()
        {
            PxvInst = new PXV_InstClass();
            // The key bytes are passed to Init as a Base64 string. The remaining arguments are
            // left null or 0.
            PxvInst.Init(null, Convert.ToBase64String(_byteLicenseKey), null, null, null, 0, null);
            _auxInst = (IAUX_Inst)PxvInst.GetExtension("AUX");
            _fsInst = (IAFS_Inst)PxvInst.GetExtension("AFS");
            _pxcInst = (IPXC_Inst)PxvInst.GetExtension("PXC");
            _pxsInst = (IPXS_Inst)PxvInst.GetExtension("PXS");
            _uiInst = (IUIX_Inst)PxvInst.GetExtension("UIX");

            // Each setting change is followed by FireAppPrefsChanged with the same change code, so
            // the SDK is told about each preference in turn.
            PxvInst.Settings["Docs.SingleWnd"].Bool = true;
            PxvInst.FireAppPrefsChanged((PXV_AppPrefsChanges)9);
            PxvInst.Settings["Docs.HideSingleTab"].Bool = true;
            PxvInst.FireAppPrefsChanged((PXV_AppPrefsChanges)9);
            PxvInst.Settings["Docs.CanOpenByDrop"].Int = 1;
            PxvInst.FireAppPrefsChanged((PXV_AppPrefsChanges)9);
            PxvInst.Settings["Docs.AutoSyncDocPanesLayouts"].v = false;
            PxvInst.FireAppPrefsChanged((PXV_AppPrefsChanges)9);
            InitIDS();
            LoadPdfOptimizerPlugin();
        }

        /// <summary>
        /// Drops the extension references, shuts the SDK down, then forces a collection and waits
        /// for finalizers, so objects dropped here are finalized before the method returns. Errors
        /// are logged and printed but not rethrown.
        /// </summary>
        public static void FinalizeSDK()
        {
            try
            {
                if (_instance == null) return;
                _auxInst = null;
                _fsInst = null;
                _pxcInst = null;
                _pxsInst = null;
                _uiInst = null;
                PxvInst.Shutdown(0);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                _instance = null;
            }
            catch (Exception e)
            {
                Logger.LogException(e, e.Message);
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Swaps three incoming culture codes for the ones shown and lowercases the result, e.g.
        /// "ar-EG" becomes "ar-sa" and "de-DE" becomes "de-de". lang must not be null, because
        /// Equals is called on it.
        /// </summary>
        public static void SetLanguage(string lang)
        {
            if (lang.Equals("ar-EG"))
            {
                lang = "ar-SA";
            }
            else if (lang.Equals("nb-NO"))
            {
                lang = "he-IL";
            }
            else if (lang.Equals("nn-NO"))
            {
                lang = "gl-ES";
            }
            PxvInst.SetCurrentUILang(lang.ToLower());
        }

        /// <summary>
        /// Scans main frames in index order and compares the file name of each frame's active
        /// document view only. The first match wins, and null is returned when nothing matches.
        /// Most path overloads dereference the result without a check, so the file must be open and
        /// active in some frame.
        /// </summary>
        private static IPXV_Document GetDocumentFromFilePath(string filePath)
        {
            try
            {
                for (uint i = 0; i < PxvInst.MainFrmCount; i++)
                {
                    // string.Equals is ordinal and case-sensitive, so "C:\a.pdf" does not match
                    // "c:\a.pdf".
                    if (PxvInst.get_MainFrm(i).View.DocViewsArea.ActiveDocView.Doc.CoreDoc.SrcInfo.ActualFileName.Equals(filePath))
                    {
                        return PxvInst.get_MainFrm(i).View.DocViewsArea.ActiveDocView.Doc;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, e.Message);
                throw new PDFXCException(FormatError(e), e);
            }
            return null;
        }

        public static IPXV_PagesView PagesView(string filePath)
        {
            return GetDocumentFromFilePath(filePath).ActiveView.PagesView;
        }

        /// <summary>
        /// Tools that ToolEnum2ID does not map produce -1, which is passed to the SDK unchanged.
        /// </summary>
        public static void ActivateTool(string filePath, Tools tool)
        {
            GetDocumentFromFilePath(filePath).ActivateTool(ToolEnum2ID(tool));
        }

        public static void ActivateTool(IPXV_Document doc, Tools tool)
        {
            doc.ActivateTool(ToolEnum2ID(tool));
        }

        public static IPXV_MainView GetMainViewFromUIObj(IUIX_Obj obj)
        {
            return PxvInst.GetMainViewFromUIObj(obj);
        }

        public static void ZoomIn(string filePath)
        {
            ZoomIn(GetDocumentFromFilePath(filePath));
        }

        public static void ZoomIn(IPXV_Document doc)
        {
            doc.ActiveView.PagesView.ZoomInOut(true);
        }

        public static void ZoomOut(string filePath)
        {
            ZoomOut(GetDocumentFromFilePath(filePath));
        }

        public static void ZoomOut(IPXV_Document doc)
        {
            doc.ActiveView.PagesView.ZoomInOut(false);
        }

        public static void SetZoom(string filePath, PXV_ZoomMode zoomMode, double zoomLevel)
        {
            SetZoom(GetDocumentFromFilePath(filePath), zoomMode, zoomLevel);
        }

        /// <summary>
        /// Every link is null-conditional, so a null document does nothing. This includes a path
        /// overload whose file is not open, since that passes null.
        /// </summary>
        public static void SetZoom(IPXV_Document doc, PXV_ZoomMode zoomMode, double zoomLevel)
        {
            doc?.ActiveView?.PagesView?.Layout?.SetZoom(zoomMode, zoomLevel);
        }

        /// <summary>
        /// Page numbers here are zero-based. GotoNextPage compares them with Count - 1, and
        /// GotoPrevPage stops at 0.
        /// </summary>
        private static uint CurrentPage(IPXV_Document doc)
        {
            return doc.ActiveView.PagesView.Layout.CurrentPage;
        }

        private static uint TotalNbrPages(IPXV_Document doc)
        {
            return doc.CoreDoc.Pages.Count;
        }

        /// <summary>
        /// Convert.ToInt32 on the uint result throws OverflowException only above int.MaxValue.
        /// </summary>
        public static int CurrentPageNumber(string filePath)
        {
            return Convert.ToInt32(CurrentPageNumber(GetDocumentFromFilePath(filePath)));
        }

        public static uint CurrentPageNumber(IPXV_Document doc)
        {
            return doc.ActiveView.PagesView.Layout.CurrentPage;
        }

        public static int TotalPages(string filePath)
        {
            return Convert.ToInt32(TotalPages(GetDocumentFromFilePath(filePath)));
        }

        public static uint TotalPages(IPXV_Document doc)
        {
            return doc.CoreDoc.Pages.Count;
        }

        /// <summary>
        /// page is zero-based. The int-to-uint cast is unchecked by default, so -1 becomes
        /// 4294967295.
        /// </summary>
        public static void GotoPage(string filePath, int page)
        {
            GotoPage(GetDocumentFromFilePath(filePath), (uint)page);
        }

        public static void GotoPage(IPXV_Document doc, uint page)
        {
            doc.ActiveView.PagesView.Layout.CurrentPage = page;
        }

        public static void GotoNextPage(string filePath)
        {
            GotoNextPage(GetDocumentFromFilePath(filePath));
        }

        /// <summary>
        /// Moves forward only when the current page is not the last. With 5 pages, current page 4
        /// equals Count - 1 and stays put, while current page 2 moves to 3.
        /// </summary>
        public static void GotoNextPage(IPXV_Document doc)
        {
            if (CurrentPage(doc) != TotalNbrPages(doc) - 1)
            {
                doc.ActiveView.PagesView.Layout.CurrentPage++;
            }
        }

        public static void GotoPrevPage(string filePath)
        {
            GotoPrevPage(GetDocumentFromFilePath(filePath));
        }

        /// <summary>
        /// Stays at page 0 instead of wrapping around.
        /// </summary>
        public static void GotoPrevPage(IPXV_Document doc)
        {
            if (CurrentPage(doc) > 0)
            {
                doc.ActiveView.PagesView.Layout.CurrentPage--;
            }
        }

        /// <summary>
        /// A null, empty or whitespace newPath saves the document back to oldPath. Destination
        /// turns the chosen string into an SDK file name.
        /// </summary>
        public static void Save(string oldPath, string newPath = "")
        {
            GetDocumentFromFilePath(oldPath).Save(Destination(string.IsNullOrWhiteSpace(newPath) ? oldPath : newPath), 8);
        }

        /// <summary>
        /// Picks the frame by index instead of by path and saves that frame's active document.
        /// </summary>
        public static void Save(int index, string filePath)
        {
            PxvInst.get_MainFrm((uint)index).View.DocViewsArea.ActiveDocView.Doc.Save(Destination(filePath), 8);
        }

        /// <summary>
        /// Works on a separate core document opened from inputFilePath, not on a document shown in
        /// the viewer. The password is applied only when the open reports one. The optimize
        /// operation changes that document in place, and the result is written to outputFilePath
        /// and closed.
        /// </summary>
        public static void SaveAsOptimized(string inputFilePath, string outputFilePath, string password)
        {
            try
            {
                var authCallback = new AuthCallback();
                var inputFile = _fsInst.DefaultFileSys.StringToName(inputFilePath, 0);
                var doc = _pxcInst.OpenDocumentFrom(inputFile, authCallback);
                if (authCallback.HasPassword)
                {
                    doc.AuthorizeWithPassword(password);
                }

                var docFromFile = PxvInst.CreateOp(nIDS[(int)IDS.cmd_doc_optimize]);
                // Input is a list, and Add appends the document as its single entry.
                docFromFile.Params.Root["Input"]
                    .Add()
                    .v = doc;

                // The image, font, discard-objects and discard-user-data stages are turned off, so
                // only the CleanUp stage runs, with the flags below.
                docFromFile.Params.Root["Options"]["Images"]["Enabled"].v = false;
                docFromFile.Params.Root["Options"]["Fonts"]["Enabled"].v = false;
                docFromFile.Params.Root["Options"]["DiscardObjects"]["Enabled"].v = false;
                docFromFile.Params.Root["Options"]["DiscardUserData"]["Enabled"].v = false;
                docFromFile.Params.Root["Options"]["CleanUp"]["Enabled"].v = true;
                docFromFile.Params.Root["Options"]["CleanUp"]["Flags"].v =
                    OptimizeDocumentFlags.UseFlate |
                    OptimizeDocumentFlags.EncodeStreams |
                    OptimizeDocumentFlags.DiscardBookmarks |
                    OptimizeDocumentFlags.DiscardLinks |
                    OptimizeDocumentFlags.DiscardNamed |
                    OptimizeDocumentFlags.DiscardFonts |
                    OptimizeDocumentFlags.DiscardImages |
                    OptimizeDocumentFlags.DiscardXForms
                    ;
                // Blocks until the operation ends, so WriteToFile sees the optimized content.
                PxvInst.AsyncDoAndWaitForFinish(docFromFile, 0);

                doc.WriteToFile(outputFilePath);
                doc.Close();
            }
            catch (Exception e)
            {
                Logger.LogException(e, e.Message);
                throw new PDFXCException(FormatError(e), e);
            }
        }

        public static void InvalidatePages(string filePath)
        {
            InvalidatePages(GetDocumentFromFilePath(filePath));
        }

        public static void InvalidatePages(IPXV_Document doc)
        {
            doc.InvalidatePages(null, false);
        }

        public static void ShowPane(string filePath, IDS pane)
        {
            ShowPane(GetDocumentFromFilePath(filePath).ActiveView, pane);
        }

        /// <summary>
        /// Only thumbnails and bookmarks are handled, and any other IDS value does nothing.
        /// SetPaneLayout receives the pane's UI object before the pane is shown.
        /// </summary>
        public static void ShowPane(IPXV_DocumentView docView, IDS pane)
        {
            switch (pane)
            {
                case IDS.pageThumbnailsView:
                    SetPaneLayout(docView, docView.PageThumbsView.Obj);
                    docView.Panes.Show(docView.PageThumbsView);
                    break;
                case IDS.bookmarksView:
                    SetPaneLayout(docView, docView.BookmarksView.Obj);
                    docView.Panes.Show(docView.BookmarksView);
                    break;
            }
        }

        public static void HidePane(string filePath, IDS pane)
        {
            HidePane(GetDocumentFromFilePath(filePath).ActiveView, pane);
        }

        /// <summary>
        /// Mirrors ShowPane: the layout is applied first, then the pane is hidden. Other IDS values
        /// are ignored.
        /// </summary>
        public static void HidePane(IPXV_DocumentView docView, IDS pane)
        {
            switch (pane)
            {
                case IDS.pageThumbnailsView:
                    SetPaneLayout(docView, docView.PageThumbsView.Obj);
                    docView.Panes.Hide(docView.PageThumbsView);
                    break;
                case IDS.bookmarksView:
                    SetPaneLayout(docView, docView.BookmarksView.Obj);
                    docView.Panes.Hide(docView.BookmarksView);
                    break;
            }
        }

        public static bool IsPaneVisible(string filePath, IDS pane)
        {
            return IsPaneVisible(GetDocumentFromFilePath(filePath), pane);
        }

        /// <summary>
        /// Walks the active view's panes and returns the visibility of the first one whose ID
        /// equals the nIDS entry for pane. It returns false when no pane has that ID.
        /// </summary>
        public static bool IsPaneVisible(IPXV_Document doc, IDS pane)
        {
            var panes = doc.ActiveView.Panes;
            foreach (IPXV_View view in panes)
            {
                if (view.ID.Equals(nIDS[(int)pane]))
                {
                    return panes.IsVisible[view];
                }
            }
            return false;
        }

        /// <summary>
        /// Hides the top command pane first, then turns off each listed command bar by its ID from
        /// nIDS.
        /// </summary>
        private static void HideBars()
        {
            PxvInst.ActiveMainFrm.View.CmdPaneTop.Hide();
            PxvInst.ShowCmdBar2(nIDS[(int)IDS.cmdPane_Standard], false);
            PxvInst.ShowCmdBar2(nIDS[(int)IDS.cmdPane_AdvancedEdit], false);
            PxvInst.ShowCmdBar2(nIDS[(int)IDS.cmdPane_Comment], false);
            PxvInst.ShowCmdBar2(nIDS[(int)IDS.cmdPane_FillAndSign], false);
            PxvInst.ShowCmdBar2(nIDS[(int)IDS.cmdPane_FindText], false);
            PxvInst.ShowCmdBar2(nIDS[(int)IDS.cmdPane_Forms], false);
            PxvInst.ShowCmdBar2(nIDS[(int)IDS.cmdPane_Layers], false);
            PxvInst.ShowCmdBar2(nIDS[(int)IDS.cmdPane_Navigation], false);
            PxvInst.ShowCmdBar2(nIDS[(int)IDS.cmdPane_Salesforce], false);
            PxvInst.ShowCmdBar2(nIDS[(int)IDS.cmdPane_Tools], false);
            PxvInst.ShowCmdBar2(nIDS[(int)IDS.cmdPane_Typewriter], false);
            PxvInst.ShowCmdBar2(nIDS[(int)IDS.cmdPane_View], false);
        }

        /// <summary>
        /// Diagnostic output that pairs a numeric ID with its SDK string name.
        /// </summary>
        public static void PrintControllerEvents(int id)
        {
            Console.WriteLine("ID: {0} - sID: {1}", id, PxvInst.ID2Str(id));
        }

        public static string EventName(int id)
        {
            return string.Format("ID: {0} - Name: {1}", id, PxvInst.ID2Str(id));
        }

        /// <summary>
        /// Wraps the .NET Stream in DefaultStream so the core SDK can read from it. No
        /// authentication callback is passed here.
        /// </summary>
        public static IPXC_Document OpenCoreDocumentFromStream(Stream s)
        {
            var ss = new DefaultStream(s);
            return _pxcInst.OpenDocumentFrom(ss);
        }

        /// <summary>
        /// The three public overloads all funnel into the private one, passing null for whichever
        /// of password and passwordHandler they lack.
        /// </summary>
        public static async Task<PdfDocumentInformation> CreateDocInfo(string filePath, IntPtr windowHandle, PdfCallbacks callbacks)
        {
            return await CreateDocInfo(filePath, null, null, windowHandle, callbacks);
        }

        public static async Task<PdfDocumentInformation> CreateDocInfo(string filePath, string password, IntPtr windowHandle, PdfCallbacks callbacks)
        {
            return await CreateDocInfo(filePath, password, null, windowHandle, callbacks);
        }

        public static async Task<PdfDocumentInformation> CreateDocInfo(string filePath,
            Func<bool, string> passwordHandler, IntPtr windowHandle, PdfCallbacks callbacks)
        {
            return await CreateDocInfo(filePath, null, passwordHandler, windowHandle, callbacks);
        }

        /// <summary>
        /// Opens the core document, resolves a password if the file needs one, queues background
        /// text extraction, and returns the document information. Dispatcher.CurrentDispatcher
        /// belongs to the calling thread, so the text extraction is queued on the caller's
        /// dispatcher, which should be the UI thread.
        /// </summary>
        private static async Task<PdfDocumentInformation> CreateDocInfo(string filePath, string password,
            Func<bool, string> passwordHandler, IntPtr windowHandle, PdfCallbacks callbacks)
        {
            try
            {
                var uiDispatcher = Dispatcher.CurrentDispatcher;
                var authCallback = new AuthCallback();
                var doc = _pxcInst.OpenDocumentFromFile(filePath, authCallback);
                if (authCallback.HasPassword)
                {
                    // Awaits a task that invokes an empty action at ContextIdle priority, so all
                    // queued dispatcher work of higher priority has run before the first password
                    // attempt.
                    await Task.Factory.StartNew(() => uiDispatcher.Invoke(() => { }, DispatcherPriority.ContextIdle));
                    var ok = false;
                    // Retries until a password is accepted. Without a handler, the first failure
                    // closes the document and rethrows, and the outer catch wraps that exception.
                    // With a handler, it is asked with true once some non-null password has been
                    // tried. Example: password null fails, handler(false) returns "abc", that
                    // fails, handler(true) returns null, the document is closed and null is
                    // returned.
                    while (!ok)
                    {
                        try
                        {
                            doc.AuthorizeWithPassword(password);
                            ok = true;
                        }
                        catch (Exception e)
                        {
                            Logger.LogException(e, e.Message);
                            if (passwordHandler == null)
                            {
                                doc.Close();
                                throw;
                            }

                            password = passwordHandler(password != null);
                            if (password == null)
                            {
                                doc.Close();
                                return null;
                            }
                        }
                    }
                }

                // Returns before this runs. The outer action queues one GetText call per page at
                // ApplicationIdle, so extraction happens page by page while the UI is idle. A
                // failing page is logged without stopping the others.
                uiDispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        for (uint i = 0; i < doc.Pages.Count; i++)
                        {
                            // Declared inside the loop, so each queued closure captures its own
                            // page.
                            var page = doc.Pages[i];
                            uiDispatcher.BeginInvoke(new Action(() =>
                            {
                                try
                                {
                                    page.GetText();
                                }
                                catch (Exception e)
                                {
                                    Logger.LogException(e, e.Message);
                                }
                            }), DispatcherPriority.ApplicationIdle);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogException(e, e.Message);
                        // Ignore
                    }
                }));

                // Receives the password that was actually accepted, which may have come from the
                // handler rather than the argument.
                return new PdfDocumentInformation(callbacks, filePath, doc, authCallback.HasPassword, password, windowHandle);
            }
            catch (Exception e)
            {
                Logger.LogException(e, e.Message);
                throw new PDFXCException(FormatError(e), e);
            }
        }

        /// <summary>
        /// Converts a path string into a name in the SDK's default file system, for the Save
        /// overloads.
        /// </summary>
        private static IAFS_Name Destination(string s)
        {
            return _fsInst.DefaultFileSys.StringToName(s, 0);
        }

        public static void RotateCurrentPage(string filePath, RotateDirection direction )
        {
            RotateCurrentPage(GetDocumentFromFilePath(filePath), direction);
        }

        /// <summary>
        /// Rotates only the page that is current in the active view. The range type selects the
        /// current page, and the index comes from the layout.
        /// </summary>
        public static void RotateCurrentPage(IPXV_Document doc, RotateDirection direction)
        {
            try
            {
                var op = PxvInst.CreateOp(nIDS[(int)IDS.cc_rotate_pages]);
                op.Params.Root["Input"].v = doc;
                var options = op.Params.Root["Options"];
                options["PagesRange.Type"].Int = (int)DropdownPageRanges.CurrentPage;
                options["PagesRange.Current"].Int = (int)CurrentPageNumber(doc);
                options["Direction"].Int = (int)direction;
                op.Do();
            }
            catch (Exception e)
            {
                Logger.LogException(e, e.Message);
                throw new PDFXCException(FormatError(e), e);
            }
        }

        public static void RotateAllPages(string filePath, RotateDirection direction)
        {
            RotateAllPages(GetDocumentFromFilePath(filePath), direction);
        }

        /// <summary>
        /// Unlike RotateCurrentPage, this sets the range type by the string value "All", so no page
        /// index is needed.
        /// </summary>
        public static void RotateAllPages(IPXV_Document doc, RotateDirection direction)
        {
            try
            {
                var op = PxvInst.CreateOp(nIDS[(int)IDS.cc_rotate_pages]);
                op.Params.Root["Input"].v = doc;
                var options = op.Params.Root["Options"];
                options["PagesRange.Type"].v = "All";
                options["Direction"].Int = (int)direction;
                op.Do();
            }
            catch (Exception e)
            {
                Logger.LogException(e, e.Message);
                throw new PDFXCException(FormatError(e), e);
            }
        }

        /// <summary>
        /// Runs the extract operation for one page of sourceDoc. Comments and fields are set to
        /// None, bookmarks to Retain, and source pages are kept. The output is returned with "as",
        /// so the result is null if Output is not an IPXC_Document.
        /// </summary>
        public static IPXC_Document ExtractPage(IPXC_Document sourceDoc, int page)
        {
            try
            {
                var op = PxvInst.CreateOp(nIDS[(int)IDS.cc_extract_page]);
                op.Params.Root["Input"].v = sourceDoc;
                var options = op.Params.Root["Options"];
                options["PagesRange.Type"].Int = (int)DropdownPageRanges.CurrentPage;
                options["PagesRange.Current"].Int = page;
                options["CommentsAction"].Int = (int)AnnotationsAdvOptions.None;
                options["FieldsAction"].Int = (int)AnnotationsAdvOptions.None;
                options["BookmarksAction"].Int = (int)AnnotationsAdvOptions.Retain;
                options["DeletePages"].Bool = false;
                options["ExtractPagesAction"].Int = (int)DocDurationOptions.HideInUI;
                op.Do();
                return op.Params.Root["Output"].v as IPXC_Document;
            }
            catch (Exception e)
            {
                Logger.LogException(e, e.Message);
                throw new PDFXCException(FormatError(e), e);
            }
        }

        /// <summary>
        /// Imports pages from sourceDoc into destDoc, with Position and PositionStop both set to
        /// page. IsWorking stays true for the duration of the operation, and errors are logged and
        /// wrapped.
        /// </summary>
        public static void ReplacePage(IPXC_Document destDoc, IPXC_Document sourceDoc, int page)
        {
            IsWorking = true;
            try
            {
                var op = PxvInst.CreateOp(nIDS[(int)IDS.cc_import_pages]);
                op.Params.Root["Input"].v = destDoc;
                var options = op.Params.Root["Options"];
                options["PagesRange.Type"].Int = (int)DropdownPageRanges.SelectedPages;
                options["PagesRange.Filter"].Int = (int)NBitSetChange.Add;
                options["CommentsAction"].Int = (int)AnnotationsAdvOptions.None;
                options["FieldsAction"].Int = (int)AnnotationsAdvOptions.None;
                options["BookmarksAction"].Int = (int)AnnotationsAdvOptions.Retain;
                options["ContentOnly"].Bool = false;
                options["Position"].Int = page;
                options["PositionStop"].Int = page;
                options["Src"].v = sourceDoc;
                op.Do();
            }
            catch (Exception e)
            {
                Logger.LogException(e, e.Message);
                throw new PDFXCException(FormatError(e), e);
            }
            finally
            {
                IsWorking = false;
            }
        }

        /// <summary>
        /// Tools.Text maps to the square annotation tool, so this changes the "SC" entry of that
        /// tool's current comment style to the rgbd string shown.
        /// </summary>
        public static void SetSquareOutlineColor()
        {
            PxvInst.CommentStylesManager.GetCurrentStyle(ToolEnum2ID(Tools.Text))["SC"].String = "rgbd(32, 148, 224)";
        }

        /// <summary>
        /// Returns one box of the page at a zero-based index, with the box type chosen by the cast
        /// value.
        /// </summary>
        public static PXC_Rect GetPageRect(string filePath, int page)
        {
            return GetDocumentFromFilePath(filePath).CoreDoc.Pages[(uint)page].get_Box((PXC_BoxType)6);
        }

        public static tagRECT PageRectToScreen(string filePath, int page, PXC_Rect rect)
        {
            return PageRectToScreen(GetDocumentFromFilePath(filePath), page, rect);
        }

        /// <summary>
        /// Two conversions: the layout maps page coordinates to a device rectangle in the pages
        /// view's client area, then the view maps that rectangle to screen coordinates.
        /// </summary>
        public static tagRECT PageRectToScreen(IPXV_Document doc, int page, PXC_Rect rect)
        {
            var pagesLayout = doc.ActiveView.PagesView.Layout;
            var rcPageR = pagesLayout.PageRectToDeviceRect((uint)page, ref rect, true);
            doc.ActiveView.PagesView.Obj.ClientRectToScreen(ref rcPageR, out var rcScreen);
            return rcScreen;
        }

        /// <summary>
        /// Turns the screen tagRECT into a WPF Rect by taking differences. For example, left 100
        /// and right 700 give width 600. A page with no layout region gives an empty rectangle, so
        /// the result is a zero-size Rect at the view's client origin on screen.
        /// </summary>
        public static Rect GetScreenPageViewBounds(string filePath, int page)
        {
            var pagesView = PagesView(filePath);
            var rcPageR = GetPageViewBounds(pagesView, page);
            pagesView.Obj.ClientRectToScreen(ref rcPageR, out var rcScreen);
            return new Rect(rcScreen.left, rcScreen.top, rcScreen.right - rcScreen.left, rcScreen.bottom - rcScreen.top);
        }

        /// <summary>
        /// Only regions in the current layout are searched. The visible rectangle of the first
        /// region whose nPage equals page is returned, otherwise a zeroed tagRECT.
        /// </summary>
        public static tagRECT GetPageViewBounds(IPXV_PagesView pagesView, int page)
        {
            var pagesLayout = pagesView.Layout;
            for (uint i = 0; i < pagesLayout.LayoutRegions.Count; i++)
            {
                if (pagesLayout.LayoutRegions[i].nPage == page)
                {
                    return pagesLayout.LayoutRegions[i].rcVisibleRect;
                }
            }
            return new tagRECT();
        }

        /// <summary>
        /// Compares the annotation's type atom with the atoms for three names. A null annot yields
        /// a null type, which equals no atom, so the result is false.
        /// </summary>
        public static bool IsStampViewAnnotationType(IPXC_Annotation annot)
        {
            return annot?.Type == _pxsInst.StrToAtom("Square")
                || annot?.Type == _pxsInst.StrToAtom("FreeText")
                || annot?.Type == _pxsInst.StrToAtom("TextBox");
        }

        public static void PrintAnnotType(IPXC_Annotation annot)
        {
            Console.WriteLine("{0} {1}", annot.Type, _pxsInst.AtomToStr(annot.Type));
        }

        public static void RemoveAnnotations(string filePath)
        {
            RemoveAnnotations(GetDocumentFromFilePath(filePath));
        }

        /// <summary>
        /// Collects every annotation of the three types on all pages into the delete operation's
        /// Input list. The operation runs only when at least one was found, so a document without
        /// such annotations is left untouched.
        /// </summary>
        public static void RemoveAnnotations(IPXV_Document doc)
        {
            try
            {
                var op = PxvInst.CreateOp(nIDS[(int)IDS.cc_delete_comments]);
                var input = op.Params.Root["Input"];
                var count = 0;
                for (uint i = 0; i < doc.CoreDoc.Pages.Count; i++)
                {
                    var page = doc.CoreDoc.Pages[i];
                    var numAnnots = page.GetAnnotsCount();
                    if (numAnnots != 0)
                    {
                        for (uint j = 0; j < numAnnots; j++)
                        {
                            var annot = page.GetAnnot(j);
                            if (IsStampViewAnnotationType(annot))
                            {
                                input.Add().v = annot;
                                count++;
                            }
                        }
                    }
                }
                if (count > 0)
                {
                    op.Do();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, e.Message);
                throw new PDFXCException(FormatError(e), e);
            }
        }

        public static string Atm2String(uint atm)
        {
            return _pxsInst.AtomToStr(atm);
        }

        /// <summary>
        /// Tools.Text maps to the square annotation tool. Unmapped tools return -1.
        /// </summary>
        public static int ToolEnum2ID(Tools tool)
        {
            switch (tool)
            {
                case Tools.Hand:
                    return PxvInst.Str2ID("tool.hand");
                case Tools.Select:
                    return PxvInst.Str2ID("tool.selectText");
                case Tools.Highlight:
                    return PxvInst.Str2ID("tool.annot.highlight");
                case Tools.StickyNote:
                    return PxvInst.Str2ID("tool.annot.stickyNote");
                case Tools.Text:
                    return PxvInst.Str2ID("tool.annot.square");
                default:
                    return -1;
            }
        }

        public static string ToolEnum2String (Tools tool)
        {
            return ID2STR(ToolEnum2ID(tool));
        }
        /// <summary>
        /// Reverse of ToolEnum2ID, so Text becomes the "tool.annot.square" ID and maps back to
        /// Text. Any unrecognized ID falls back to Select.
        /// </summary>
        public static Tools ID2ToolEnum(int id)
        {
            switch (PxvInst.ID2Str(id))
            {
                case "tool.hand":
                    return Tools.Hand;
                case "tool.selectText":
                    return Tools.Select;
                case "tool.annot.highlight":
                    return Tools.Highlight;
                case "tool.annot.stickyNote":
                    return Tools.StickyNote;
                case "tool.annot.square":
                    return Tools.Text;
                default:
                    return Tools.Select;
            }
        }

        public static string ID2STR(int id)
        {
            return PxvInst.ID2Str(id);
        }

        public static void ExecuteCmd(string filePath, Commands cmd)
        {
            ExecuteCmd(GetDocumentFromFilePath(filePath), cmd);
        }

        /// <summary>
        /// id starts as cmd_undo, so a Commands value that is not in the switch runs undo. The
        /// command targets the active view's UI object, and failures are logged and printed, not
        /// rethrown.
        /// </summary>
        public static void ExecuteCmd(IPXV_Document doc, Commands cmd)
        {
            var id = IDS.cmd_undo;
            switch (cmd)
            {
                case Commands.Print: id = IDS.cmd_print; break;
                case Commands.Undo: id = IDS.cmd_undo; break;
                case Commands.Redo: id = IDS.cmd_redo; break;
                case Commands.Cut: id = IDS.cmd_cut; break;
                case Commands.Copy: id = IDS.cmd_copy; break;
                case Commands.Paste: id = IDS.cmd_paste; break;
                case Commands.Search: id = IDS.cmd_find; break;
            }
            try
            {
                _uiInst.CmdManager.ExecCmd2(nIDS[(int)id], doc.ActiveView.Obj);
            }
            catch (Exception e)
            {
                Logger.LogException(e,e.Message);
                Console.WriteLine(FormatError(e));
            }
        }

        /// <summary>
        /// Returns false instead of throwing when no open document matches the path.
        /// </summary>
        public static bool HasSelection(string filePath)
        {
            var doc = GetDocumentFromFilePath(filePath);
            if (doc == null)
            {
                return false;
            }
            return HasSelection(doc);
        }

        /// <summary>
        /// An active inline text editor takes precedence. Otherwise, a null ActiveSel yields false,
        /// because null compared with false is false.
        /// </summary>
        public static bool HasSelection(IPXV_Document doc)
        {
            if (doc.ActiveTextEditor != null)
            {
                return doc.ActiveTextEditor?.EditCtl.HasSel ?? false;
            }
            return doc.ActiveSel?.IsEmpty == false;
        }

        /// <summary>
        /// Inside an inline editor, the whole text range from 0 to TextLength is selected.
        /// Otherwise, a text selection spans characters 0 to CharCount on each page. A document
        /// with no pages gets no selection.
        /// </summary>
        public static void SelectAllText(string filePath)
        {
            var doc = GetDocumentFromFilePath(filePath);
            if (doc == null)
            {
                return;
            }
            if (doc.ActiveTextEditor != null)
            {
                doc.ActiveTextEditor.EditCtl.SetPlainSel(0, doc.ActiveTextEditor.EditCtl.TextLength);
                return;
            }
            var sel = (IPXV_TextSelection)doc.CreateStdSel((uint)PxvInst.Str2ID("selection.text"));
            for (uint i = 0; i < doc.CoreDoc.Pages.Count; i++)
            {
                var pageSelection = sel.GetSel(i);
                var pageCountCharsWithImages = doc.CoreDoc.Pages[i].GetText().CharCount;
                pageSelection.SelectChars(0, pageCountCharsWithImages);
                // OnAdd, ActiveSel and Show run after each page is added, so the selection is
                // registered and redrawn once per page.
                sel.OnAdd(doc);
                doc.ActiveSel = sel;
                sel.Show();
            }
        }

        /// <summary>
        /// Clears the inline editor's selection when one is active. Otherwise it clears the
        /// document selection, if there is one.
        /// </summary>
        public static void ClearSelection(IPXV_Document doc)
        {
            if (doc.ActiveTextEditor != null)
            {
                doc.ActiveTextEditor.EditCtl.ClearSel();
                return;
            }

            doc.ActiveSel?.Clear();
        }


        public static string FormatError(Exception e)
        {
            string res = _auxInst.FormatHRESULT(Marshal.GetHRForException(e), 1);
            if(res.ToLower().Contains("unknown error"))
            {
                res = e.Message;
            }

            res += " @: " + e.StackTrace.Substring(e.StackTrace.LastIndexOf("\\", StringComparison.Ordinal) + 1);
            return res;
        }

        /// <summary>
        /// Depends on FormatError's format: the text before the first '@' is trimmed and compared
        /// exactly with "Wrong password.".
        /// </summary>
        public static bool IsWrongPasswordException(Exception e)
        {
            var res = FormatError(e).Split('@');
            return res[0].Trim().Equals("Wrong password.");
        }

        /// <summary>
        /// Every integer from cmd_undo up to idsCOUNT must be a defined IDS member, because its
        /// name is read. Names with a leading underscore get 0. Other names have underscores turned
        /// into dots before lookup, so cc_rotate_pages becomes "cc.rotate.pages" and
        /// cmdPane_Standard becomes "cmdPane.Standard".
        /// </summary>
        private static void InitIDS()
        {
            nIDS = new int[(int)IDS.idsCOUNT];
            for (var i = IDS.cmd_undo; i < IDS.idsCOUNT; i++)
            {
                var name = Enum.GetName(typeof(IDS), i);
                if (name[0] == '_')
                {
                    nIDS[(int)i] = 0;
                    continue;
                }
                name = name.Replace('_', '.');
                nIDS[(int)i] = PxvInst.Str2ID(name);
            }
        }

        /// <summary>
        /// The path is the base directory plus "\Vendor\Plugins", and AddPluginFromFile is
        /// bracketed by StartLoadingPlugins and FinishLoadingPlugins.
        /// </summary>
        private static void LoadPdfOptimizerPlugin()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory + "\\Vendor\\Plugins", "PDFOptimizer.pvp");
            PxvInst.StartLoadingPlugins();
            PxvInst.AddPluginFromFile(path);
            PxvInst.FinishLoadingPlugins();
        }

        /// <summary>
        /// The result string is created before execution, so it exists even if ExecuteJS throws.
        /// Failures are only logged, and whatever the string then holds is returned. The document
        /// from GetDocumentFromFilePath is passed unchecked.
        /// </summary>
        public static string RunJs(string filePath, string script)
        {
            var str = PxvInst.CreateString("");
            try
            {
                PxvInst.ExecuteJS(
                    GetDocumentFromFilePath(filePath),
                    script,
                    (PXV_ActionTriggerClass)5,
                    (PXV_ActionTriggerSubclass)15,
                    null,
                    str
                );
            }
            catch (Exception e)
            {
                Logger.LogException(e,e.Message);
            }
            return str.Value;
        }

        /// <summary>
        /// For each page index, with all pages when pages is null, finds top-level marked-content
        /// blocks tagged as the named OCG and deletes them. Errors are logged and swallowed, so one
        /// failing page also skips every page after it.
        /// </summary>
        public static void RemoveCoreOCG(IPXC_Document coreDoc, string ocgName, HashSet<int> pages = null)
        {
            try
            {
                if(pages == null)
                {
                    pages = new HashSet<int>(Enumerable.Range(0, (int)coreDoc.Pages.Count));
                }
                foreach (var page in pages)
                {
                    uint i = (uint)page;
                    coreDoc.CosDocument.LockDocument(true);
                    var items = new List<uint>();
                    var inMc = false;
                    // mcDepth tracks nesting, so only a begin item at depth 1 can start a match. A
                    // nested begin inside a match is collected but cannot start a new one.
                    var mcDepth = 0;
                    IPXC_Content contents;
                    // Unlocked on every way out of the scan, a failed one too.
                    try
                    {
                        contents = coreDoc.Pages[i].GetContent(PXC_ContentAccessMode.PXC_CAM_Write);
                        for (uint j = 0; j < contents.Items.Count; j++)
                        {
                            var item = contents.Items[j];
                            if (item.Type == PXC_CIType.PXC_CIType_MCBegin)
                            {
                                mcDepth++;
                                if (mcDepth == 1 && item.MC_Tag != "")
                                {
                                    var mcDict = item.MC_GetDict(out _);
                                    if (mcDict != null
                                        && mcDict.Dict_GetName("Type") == "OCG"
                                        && mcDict.Dict_GetString("Name") == ocgName)
                                    {
                                        inMc = true;
                                    }
                                }
                            }
                            // Runs after the begin check and before the end check, so both the
                            // matching begin item and its end item are collected. For items q,
                            // BDC(OCG x), Tj, EMC, Q, the indexes 1, 2 and 3 are collected.
                            if (inMc)
                            {
                                items.Add(j);
                            }

                            if (item.Type == PXC_CIType.PXC_CIType_MCEnd)
                            {
                                // The non-short-circuit & gives the same result here, because both
                                // operands are plain bools.
                                if (mcDepth == 1 & inMc)
                                {
                                    inMc = false;
                                }

                                mcDepth--;
                            }
                        }
                    }
                    finally
                    {
                        coreDoc.CosDocument.UnlockDocument();
                    }

                    // Pages without a matching block skip the write-back entirely.
                    if (items.Count == 0)
                    {
                        continue;
                    }
                    // Deletes from the highest collected index downwards, so the indexes still
                    // waiting stay valid. In the example, 3, 2 and 1 are removed, leaving q and Q.
                    while (items.Count > 0)
                    {
                        var index = items.Last();
                        items.Remove(index);
                        contents.Items.DeleteItems(index, 1);
                    }

                    // Writes the edited content back to the page, which only happens when
                    // something was removed.
                    coreDoc.Pages[i].PlaceContent(contents, 2);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e,e.Message);
                Console.WriteLine(e.Message);
            }
        }
    }
}
