/*
 * Serves text, caret and selection requests for the PDF shown in a window, over a WCF named pipe.
 * One shared instance hosts an endpoint for each window, addressed by the window handle. Every
 * call reads that handle from the endpoint address of the current WCF operation, runs on the
 * window's own dispatcher, and works on the document of the selected tab. A document either has an
 * active text editor, where positions count paragraphs joined by one separator each, or a page
 * text selection, where positions are indices into the text built by `DocumentTextInfo`. The
 * public members report positions in ligature form, so indices are converted between the ligature
 * and plain texts. `CreateServer` must run for a window before any call for it arrives;
 * `CloseServer` ends that window's host.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using WeldaVio.Contracts;
using WeldaVio.Extensions;
using WeldaVio.Helpers;
using WeldaVio.PDFReader.Extensions;
using WeldaVio.PDFReader.Helpers;
using WeldaVio.PDFReader.PDFXC;
using WeldaVio.Readers;
using WeldaVio.Xaml.Elements;
using PDFXEdit;

namespace WeldaVio.PDFReader.Reader
{

    public class PDFReaderService : IPDFReaderService
    {

        /// <summary>
        /// This is the single object that WCF dispatches to for every window, so all windows share
        /// the three dictionaries below.
        /// </summary>
        public static readonly PDFReaderService Instance;

        /// <summary>
        /// These three dictionaries are keyed by the window handle as a decimal string, which is
        /// also the endpoint's relative address. Entries are added when a server is created and
        /// removed once its host has closed.
        /// </summary>
        private Dictionary<string, PdfTabControl> _pdfTabControls = new Dictionary<string, PdfTabControl>();
        private Dictionary<string, Dispatcher> _dispatchers = new Dictionary<string, Dispatcher>();
        private Dictionary<string, AutoResetEvent> _autoResetEvents = new Dictionary<string, AutoResetEvent>();

        private string _handle => OperationContext.Current.EndpointDispatcher.EndpointAddress.Uri.ToString().Substring(OperationContext.Current.EndpointDispatcher.EndpointAddress.Uri.ToString().LastIndexOf('/') + 1);

        static PDFReaderService()
        {
            PDFReaderService.Instance = new PDFReaderService();
        }

        /// <summary>
        /// This creates the server that listens for new connections from App running on <paramref name="windowHandle"/>.
        /// </summary>
        /// <param name="windowHandle"></param>
        public static void CreateServer(IntPtr windowHandle, PdfTabControl pdfTabControl)
        {
            Instance._CreateServer(windowHandle, pdfTabControl);
        }

        /// <summary>
        /// Must be called on the window's UI thread, because the dispatcher that every later call
        /// is marshalled to is captured here. A second call for the same handle throws, because
        /// `Dictionary.Add` rejects duplicate keys.
        /// </summary>
        private void _CreateServer(IntPtr windowHandle, PdfTabControl pdfTabControl)
        {
            string handle = windowHandle.ToString();
            _dispatchers.Add(handle, Dispatcher.CurrentDispatcher);

            // The host lives on a background task so that the caller's UI thread is not blocked
            // while the service is open.
            Task.Factory.StartNew(() =>
            {
                AutoResetEvent autoResetEvent = new AutoResetEvent(false);
                _pdfTabControls.Add(handle, pdfTabControl);
                _autoResetEvents.Add(handle, autoResetEvent);

                //Service
                using (ServiceHost serviceHost = new ServiceHost(PDFReaderService.Instance, new Uri("net.pipe://localhost/WeldaVioPDFReaderService")))
                {
                    // WCF accepts a ready-made service object only in single-instance mode, so the
                    // host's behavior is switched to `InstanceContextMode.Single`.
                    serviceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.Single;
                    serviceHost.AddServiceEndpoint(typeof(IPDFReaderService), new NetNamedPipeBinding(), handle);
                    serviceHost.Open();
                    autoResetEvent.WaitOne(); //This will keep alive the current thread (so we don't close the service)
                    serviceHost.Close();
                }

                // Cleanup runs only after `CloseServer` has released the wait and the host has
                // closed. Later calls for this handle then fail their dictionary lookup, and the
                // failure is logged.
                _autoResetEvents.Remove(handle);
                _pdfTabControls.Remove(handle);
                _dispatchers.Remove(handle);
            });
        }

        public static void CloseServer(IntPtr windowHandle)
        {
            Instance._CloseServer(windowHandle);
        }

        private void _CloseServer(IntPtr windowHandle)
        {
            // Signals the waiting host task for this window, which closes the host and removes its
            // entries. An unknown handle throws `KeyNotFoundException`.
            _autoResetEvents[windowHandle.ToString()].Set();
        }

        /// <summary>
        /// Reaching this method already proves that the pipe call got through, so it always returns
        /// true.
        /// </summary>
        public bool IsConnected()
        {
            return true;
        }

        /// <summary>
        /// Each public operation below delegates to the protected overload of the same name,
        /// through `RunForActiveDocument`, and passes positions in ligature form.
        /// </summary>
        public int GetSelectionStart()
        {
            return RunForActiveDocument((document) => GetSelectionStart(document, CharIndexType.WithLigatures));
        }

        public int GetSelectionEnd()
        {
            return RunForActiveDocument((document) => GetSelectionEnd(document, CharIndexType.WithLigatures));
        }

        public bool HasSelection()
        {
            return RunForActiveDocument(HasSelection);
        }

        public string ReadSelection()
        {
            return RunForActiveDocument(ReadSelection);
        }

        public void SelectText(int startIndex, int length)
        {
            RunForActiveDocument((document) => SelectText(document, startIndex, length, CharIndexType.WithLigatures));
        }

        public void ClearSelection(SelectionBoundary selectionBoundary)
        {
            RunForActiveDocument((document) => ClearSelection(document, selectionBoundary));
        }

        public string ReadFromCaret(int charactersAfter)
        {
            return RunForActiveDocument((document) => ReadFromCaret(document, charactersAfter));
        }

        public string ReadToCaret(int charactersBfore)
        {
            return RunForActiveDocument((document) => ReadToCaret(document, charactersBfore));
        }

        public string ReadAll()
        {
            // The whole text in ligature form, as the other pipe reads give it.
            return RunForActiveDocument((document) => new DocumentTextInfo(SDKWrapper.PxvInst, document.CoreDoc).TextWithLigatures);
        }

        public int GetCursorPosition()
        {
            return RunForActiveDocument((document) => GetCursorPosition(document, CharIndexType.WithLigatures));
        }

        public void SetCursorPosition(int index)
        {
            RunForActiveDocument((document) => SetCursorPosition(document, index, CharIndexType.WithLigatures));
        }


        public void InsertText(int index, string text)
        {
            RunForActiveDocument((document) => InsertText(document, index, text));
        }

        public void ReplaceText(int startIndex, int length, string replacement)
        {
            RunForActiveDocument((document) => ReplaceText(document, startIndex, length, replacement));
        }



        public bool HasCursor()
        {
            return RunForActiveDocument((document) => HasCursor(document));
        }

        public bool CanEdit()
        {
            return RunForActiveDocument((document) => CanEdit(document));
        }

        public bool CanSelect()
        {
            return true;
        }

        /// <summary>
        /// Succeeds when any of the three reads returns text. Each read is a separate dispatched
        /// call, and the checks stop at the first non-null result.
        /// </summary>
        public bool TryParse()
        {
            return ReadToCaret(100) != null || ReadFromCaret(100) != null || ReadSelection() != null;
        }

        /// <summary>
        /// NoLigatures indices count into `DocumentTextInfo.Text`, while WithLigatures indices
        /// count into `TextWithLigatures`, where a ligature is one character.
        /// </summary>
        public enum CharIndexType
        {
            NoLigatures,
            WithLigatures
        }

        /// <summary>
        /// In the editor case the start of the plain selection is returned unconverted. Otherwise
        /// the first character of the first range on the first selected page is located by page,
        /// line and character, turned into a document index, and converted if ligature form is
        /// asked for. Returns -1 when there is no selection.
        /// </summary>
        protected int GetSelectionStart(IPXV_Document document, CharIndexType charIndexType = CharIndexType.WithLigatures)
        {

            if (!HasSelection(document))
                return -1;

            if (document.ActiveTextEditor != null)
            {
                document.ActiveTextEditor.EditCtl.GetPlainSel(out int startIndex, out int endIndex);
                return startIndex;
            }

            var activeTextSelection = document.ActiveSel as IPXV_TextSelection;
            if (activeTextSelection == null)
                return -1;

            var pageTextSelection = activeTextSelection[0];
            pageTextSelection.GetRange(0, out uint pageCharIndex, out uint pageCharRange);
            var lineIndex = document.CoreDoc.Pages[pageTextSelection.PageIndex].GetText(null, false).get_CharLineIndex(pageCharIndex);

            DocumentTextInfo documentTextInfo = new DocumentTextInfo(SDKWrapper.PxvInst, document.CoreDoc);
            int index = documentTextInfo.DocumentPositionToCharIndex((int)pageTextSelection.PageIndex, (int)lineIndex, (int)pageCharIndex);

            if (charIndexType == CharIndexType.WithLigatures)
                index = ConvertIndexNonLigatureToLigature(documentTextInfo, index);

            return index;
        }

        /// <summary>
        /// Works like `GetSelectionStart`, but uses the last range on the last selected page. The
        /// position returned is one past the last selected character, so start and end form a
        /// half-open range.
        /// </summary>
        protected int GetSelectionEnd(IPXV_Document document, CharIndexType charIndexType = CharIndexType.WithLigatures)
        {
            if (!HasSelection(document))
                return -1;


            if (document.ActiveTextEditor != null)
            {
                document.ActiveTextEditor.EditCtl.GetPlainSel(out int startIndex, out int endIndex);
                return endIndex;
            }

            var activeTextSelection = document.ActiveSel as IPXV_TextSelection;
            if (activeTextSelection == null)
                return -1;

            var pageTextSelection = activeTextSelection[activeTextSelection.Count - 1];
            pageTextSelection.GetRange(pageTextSelection.RangesCount - 1, out uint pageCharIndex, out uint pageCharRange);
            // The end character can be the first one on the next line, or past the page's last
            // character. The extension keeps it on the line of the last selected character.
            var lineIndex = document.CoreDoc.Pages[pageTextSelection.PageIndex].GetText(null, false).GetCharLineIndex(pageCharIndex + pageCharRange);

            DocumentTextInfo documentTextInfo = new DocumentTextInfo(SDKWrapper.PxvInst, document.CoreDoc);
            int index = documentTextInfo.DocumentPositionToCharIndex((int)pageTextSelection.PageIndex, (int)lineIndex, (int)(pageCharIndex + pageCharRange));

            if (charIndexType == CharIndexType.WithLigatures)
                index = ConvertIndexNonLigatureToLigature(documentTextInfo, index);

            return index;
        }


        /// <summary>
        /// A null `ActiveSel` gives false through the null-conditional comparison.
        /// </summary>
        protected bool HasSelection(IPXV_Document document)
        {
            if (document.ActiveTextEditor != null)
                return document.ActiveTextEditor?.EditCtl.HasSel ?? false;

            return document.ActiveSel?.IsEmpty == false;
        }

        protected string ReadSelection(IPXV_Document document)
        {
            if (!HasSelection(document))
                return null;

            string selectionText = null;
            if (document.ActiveTextEditor != null)
            {
                selectionText = document.ActiveTextEditor.EditCtl.GetSelBSTR();
                // Editor text separates paragraphs with '\r'; replacing it with '\n' keeps the
                // line breaks consistent with the page text.
                selectionText = selectionText.Replace("\r", "\n");
            }
            else
            {
                int startIndex = GetSelectionStart(document);
                int endIndex = GetSelectionEnd(document);
                DocumentTextInfo documentTextInfo = new DocumentTextInfo(SDKWrapper.PxvInst, document.CoreDoc);
                // Start and end are both ligature-form indices, so for example a start of 10 and
                // an end of 15 take the five characters 10 to 14 of the ligature text.
                selectionText = documentTextInfo.TextWithLigatures.Substring(startIndex, endIndex - startIndex);
            }
            return selectionText;
        }

        /// <summary>
        /// In the editor case `startIndex` and `length` count paragraph characters plus one
        /// separator per paragraph, and `charIndexType` is ignored. In the page case they are
        /// converted to plain indices, and a text selection is built on the page of the start
        /// position, made active, shown and scrolled into view.
        /// </summary>
        protected void SelectText(IPXV_Document document, int startIndex, int length, CharIndexType charIndexType = CharIndexType.WithLigatures)
        {
            if (document.ActiveTextEditor != null)
            {
                UIX_EditTextPos selectionStart = new UIX_EditTextPos();
                UIX_EditTextPos selectionEnd = new UIX_EditTextPos();

                int charactersCountPerTextIndex = 0;

                // For example, with paragraphs of lengths 3 and 4, paragraph 1 spans offsets 4 to
                // 8. A start of 5 with length 2 gives start (1,1) and end (1,3). A start or end
                // that matches no paragraph keeps the default value of `UIX_EditTextPos`.
                for (int i = 0; i < document.ActiveTextEditor.EditCtl.ParaCount; i++)
                {
                    // The start may equal the paragraph length too, for a start at the end of a
                    // paragraph or in an empty one.
                    if ((startIndex >= charactersCountPerTextIndex) && (startIndex <= charactersCountPerTextIndex + document.ActiveTextEditor.EditCtl.get_ParaTextLen(i)))
                    {
                        selectionStart.nPara = i;
                        selectionStart.nChar = startIndex - charactersCountPerTextIndex;
                    }

                    if ((startIndex + length >= charactersCountPerTextIndex) && (startIndex + length <= charactersCountPerTextIndex + document.ActiveTextEditor.EditCtl.get_ParaTextLen(i)))
                    {
                        selectionEnd.nPara = i;
                        selectionEnd.nChar = startIndex + length - charactersCountPerTextIndex;
                        break; //both are valid
                    }

                    charactersCountPerTextIndex += document.ActiveTextEditor.EditCtl.get_ParaTextLen(i) + 1; //+1 for new line character
                }

                document.ActiveTextEditor.EditCtl.SetSel(ref selectionStart, ref selectionEnd);

            }
            else
            {

                DocumentTextInfo documentTextInfo = new DocumentTextInfo(SDKWrapper.PxvInst, document.CoreDoc);
                if (charIndexType == CharIndexType.WithLigatures)
                {
                    // The last selected character is rounded up to the last plain index mapped to
                    // it, and the start is rounded down to the first. For example, a two-letter
                    // ligature at ligature index 0, selected with length 1, maps to plain indices
                    // 0 and 1, giving a length of 2.
                    int endIndex = ConvertIndexLigatureToNonLigature(documentTextInfo, startIndex + length - 1, ConvertIndexRoundDirection.Ceil);
                    startIndex = ConvertIndexLigatureToNonLigature(documentTextInfo, startIndex, ConvertIndexRoundDirection.Floor);
                    length = endIndex - startIndex + 1;
                }

                var position = documentTextInfo.CharIndexToDocumentPosition(startIndex);
                // A new standard text selection is created each time, and it replaces whatever
                // selection was active before.
                IPXV_TextSelection stdSel = (IPXV_TextSelection)document.CreateStdSel((uint)SDKWrapper.PxvInst.Str2ID("selection.text", true));

                IPXV_PageTextSelection textSel = stdSel.GetSel((uint)position.PageIndex, true);
                textSel.SelectChars((uint)position.CharIndex, (uint)length, true, false);
                stdSel.OnAdd(document);
                document.ActiveSel = stdSel;
                stdSel.Show(true, false);
                documentTextInfo.ScrollIntoView(position);
            }
        }

        /// <summary>
        /// Collapses the selection to a caret at the chosen boundary. Plain indices are used for
        /// both the read and the write, so the index needs no round trip through the ligature map.
        /// </summary>
        protected void ClearSelection(IPXV_Document document, SelectionBoundary selectionBoundary)
        {
            if (!HasSelection(document))
                return;

            int index = selectionBoundary == SelectionBoundary.Start ? GetSelectionStart(document, CharIndexType.NoLigatures) : GetSelectionEnd(document, CharIndexType.NoLigatures);
            SetCursorPosition(document, index, CharIndexType.NoLigatures);
        }

        /// <summary>
        /// In the editor case the method returns up to `charactersAfter` characters of editor text
        /// after the caret. In the page case it walks the pages from the caret's page onwards,
        /// appending ligature text, and trims the result to `charactersAfter`. Returns null when
        /// there is no caret.
        /// </summary>
        protected string ReadFromCaret(IPXV_Document document, int charactersAfter)
        {
            string textAfterCaret;

            if (document.ActiveTextEditor != null)
            {
                int caretIndex = GetCursorPosition(document, CharIndexType.WithLigatures);
                textAfterCaret = document.ActiveTextEditor.EditCtl.Text.Substring(caretIndex).Left(charactersAfter);
                textAfterCaret = textAfterCaret.Replace("\r", "\n");
                return textAfterCaret;
            }
            // The plain index locates the caret's page, and the ligature index gives the offset
            // into the ligature text that is appended.
            int characterIndex = this.GetCursorPosition(document, CharIndexType.NoLigatures);
            int characterIndexWithLigatures = this.GetCursorPosition(document, CharIndexType.WithLigatures);

            if (characterIndex == -1)
                return null;

            DocumentTextInfo docTextInfo = new DocumentTextInfo(SDKWrapper.PxvInst, document.CoreDoc);
            DocumentPosition docPos = docTextInfo.CharIndexToDocumentPosition(characterIndex);

            textAfterCaret = "";
            int i = 0;

            foreach (var pTextInfo in docTextInfo.Pages)
            {
                if (pTextInfo.Index == docPos.PageIndex)
                    textAfterCaret += pTextInfo.TextWithLigatures.Substring(characterIndexWithLigatures - i);
                else if (pTextInfo.Index > docPos.PageIndex)
                    textAfterCaret += pTextInfo.TextWithLigatures;

                // `i` sums the ligature character counts of the pages already walked, so on the
                // caret's page, caret index minus `i` is the offset within that page.
                i += pTextInfo.CharCountWithLigatures;

                // The test runs after appending, so at most six pages after the caret's page are
                // read.
                if (pTextInfo.Index > docPos.PageIndex + 5)
                    break;
                if (textAfterCaret.Length > charactersAfter)
                    break;
            }

            if (textAfterCaret.Length > charactersAfter)
                textAfterCaret = textAfterCaret.Left(charactersAfter);

            return textAfterCaret;
        }

        /// <summary>
        /// Mirrors `ReadFromCaret`, reading backwards. Pages more than five before the caret's page
        /// are only counted. Text from there up to the caret is appended, the walk stops at the
        /// caret's page, and the result keeps its last `charactersBefore` characters.
        /// </summary>
        protected string ReadToCaret(IPXV_Document document, int charactersBefore)
        {
            string textBeforCaret;

            if (document.ActiveTextEditor != null)
            {
                int caretIndex = GetCursorPosition(document, CharIndexType.WithLigatures);
                textBeforCaret = document.ActiveTextEditor.EditCtl.Text.Substring(0, caretIndex).Right(charactersBefore);
                return textBeforCaret.Replace("\r", "\n");
            }

            int characterIndex = this.GetCursorPosition(document, CharIndexType.NoLigatures);
            int characterIndexWithLigatures = this.GetCursorPosition(document, CharIndexType.WithLigatures);

            if (characterIndex == -1)
                return null;

            DocumentTextInfo docTextInfo = new DocumentTextInfo(SDKWrapper.PxvInst, document.CoreDoc);
            DocumentPosition docPos = docTextInfo.CharIndexToDocumentPosition(characterIndex);

            textBeforCaret = "";
            int i = 0;

            foreach (var pTextInfo in docTextInfo.Pages)
            {
                if (pTextInfo.Index < docPos.PageIndex - 5)
                    i += pTextInfo.CharCountWithLigatures;
                else
                {
                    if (pTextInfo.Index == docPos.PageIndex)
                    {
                        textBeforCaret += pTextInfo.TextWithLigatures.Substring(0, characterIndexWithLigatures - i);
                        break;
                    }
                    else if (pTextInfo.Index < docPos.PageIndex)
                        textBeforCaret += pTextInfo.TextWithLigatures;
                    i += pTextInfo.CharCountWithLigatures;
                }
            }

            if (textBeforCaret.Length > charactersBefore)
                textBeforCaret = textBeforCaret.Right(charactersBefore);

            return textBeforCaret;
        }



        /// <summary>
        /// The editor case ignores `charIndexType`. For example, with paragraphs of lengths 3 and 4
        /// and the caret at (1,2), it returns 3 + 1 + 2 = 6. If the caret's paragraph is not found,
        /// or there is no editor, the caret of the page text selection is used instead. Returns -1
        /// when there is no caret.
        /// </summary>
        protected int GetCursorPosition(IPXV_Document document, CharIndexType charIndexType = CharIndexType.WithLigatures)
        {
            if (document.ActiveTextEditor != null)
            {
                UIX_EditTextPos cp = document.ActiveTextEditor.EditCtl.CaretPos;
                int count = 0;
                for (int i = 0; i < document.ActiveTextEditor.EditCtl.ParaCount; i++)
                {
                    if (i == cp.nPara)
                    {
                        count += cp.nChar;
                        return count;
                    }

                    count += document.ActiveTextEditor.EditCtl.get_ParaTextLen(i);
                    count++;
                }
            }
            var position = GetDocumentPosition(document);
            if (position != null)
            {
                DocumentTextInfo documentTextInfo = new DocumentTextInfo(SDKWrapper.PxvInst, document.CoreDoc);
                int index = documentTextInfo.DocumentPositionToCharIndex(position.PageIndex, position.LineIndex, position.CharIndex);

                if (charIndexType == CharIndexType.WithLigatures)
                    index = this.ConvertIndexNonLigatureToLigature(documentTextInfo, index);

                return index;
            }

            return -1;
        }

        /// <summary>
        /// Inverse of `GetCursorPosition`. An index equal to a paragraph's end places the caret at
        /// the end of that paragraph. An index matching no paragraph leaves the caret at the
        /// default value of `UIX_EditTextPos`. In the page case a ligature index is rounded down to
        /// the first plain index mapped to it.
        /// </summary>
        protected void SetCursorPosition(IPXV_Document document, int index, CharIndexType charIndexType = CharIndexType.WithLigatures)
        {
            if (document.ActiveTextEditor != null)
            {
                UIX_EditTextPos cp = new UIX_EditTextPos();
                int count = 0;
                for (int i = 0; i < document.ActiveTextEditor.EditCtl.ParaCount; i++)
                {
                    if (index >= count && index <= count + document.ActiveTextEditor.EditCtl.get_ParaTextLen(i))
                    {
                        cp.nPara = i;
                        cp.nChar = index - count;
                        break;
                    }

                    count += document.ActiveTextEditor.EditCtl.get_ParaTextLen(i);
                    count++;
                }

                document.ActiveTextEditor.EditCtl.SetCaretPos(ref cp, false);
            }
            else
            {
                DocumentTextInfo documentTextInfo = new DocumentTextInfo(SDKWrapper.PxvInst, document.CoreDoc);

                if (charIndexType == CharIndexType.WithLigatures)
                    index = this.ConvertIndexLigatureToNonLigature(documentTextInfo, index, ConvertIndexRoundDirection.Floor);

                var position = documentTextInfo.CharIndexToDocumentPosition(index);
                IPXV_TextSelection stdSel = (IPXV_TextSelection)document.CreateStdSel((uint)SDKWrapper.PxvInst.Str2ID("selection.text", true));

                stdSel.SetCaretPos((uint)position.PageIndex, (uint)position.LineIndex, (uint)position.CharIndex);
                document.ActiveSel = stdSel;
                stdSel.Show(true, false);
            }
        }

        /// <summary>
        /// Text is inserted at the caret, which is moved to `index` first, so the order of these
        /// two calls matters.
        /// </summary>
        protected void InsertText(IPXV_Document document, int index, string text)
        {
            if (document.ActiveTextEditor == null)
                return; //this action is not supported

            SetCursorPosition(document, index, CharIndexType.WithLigatures);
            document.ActiveTextEditor.EditCtl.InsertText(text, -1);
        }

        /// <summary>
        /// Selects the range, deletes it, and inserts the replacement where the deleted text was.
        /// </summary>
        protected void ReplaceText(IPXV_Document document, int startIndex, int length, string replacement)
        {
            if (document.ActiveTextEditor == null)
                return; //this action is not supported

            this.SelectText(document, startIndex, length);
            document.ActiveTextEditor.EditCtl.DeleteSel();
            document.ActiveTextEditor.EditCtl.InsertText(replacement, -1);
        }

        protected bool HasCursor(IPXV_Document document)
        {
            if (document.ActiveTextEditor != null)
                return true;

            // Outside the editor, a cursor exists only when the active text selection reports a
            // valid caret.
            int characterIndex = GetCursorPosition(document, CharIndexType.WithLigatures);
            return characterIndex != -1;
        }

        protected bool CanEdit(IPXV_Document document)
        {
            return document.ActiveTextEditor != null;
        }

        /// <summary>
        /// The handle is read here, on the WCF thread, because it depends on the current operation
        /// context, while the action runs on the window's dispatcher thread. `Invoke` blocks until
        /// the action has finished. Exceptions on either thread are logged and not passed to the
        /// client.
        /// </summary>
        private void RunForActiveDocument(Action<IPXV_Document> action)
        {
            try
            {
                string handle = _handle;
                _dispatchers[handle].Invoke(new Action(() =>
                {
                    try
                    {
                        var document = GetActiveDocument(handle);
                        action(document);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, ex.Message);
                    }

                }));
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, ex.Message);
            }
        }

        /// <summary>
        /// Returns the action's result. When there is no active document or anything throws, it
        /// returns -1 for int results and `default(T)` otherwise, which is null for strings and
        /// false for bool, so clients can tell a failure from a real position.
        /// </summary>
        private T RunForActiveDocument<T>(Func<IPXV_Document, T> action)
        {
            try
            {
                string handle = _handle;
                return _dispatchers[handle].Invoke(new Func<T>(() =>
                {
                    try
                    {
                        var document = GetActiveDocument(handle);

                        if (document != null)
                            return action(document);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, ex.Message);
                    }

                    if (typeof(T) == typeof(int))
                        return (T)Convert.ChangeType(-1, typeof(T));

                    return default(T);
                }));
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, ex.Message);
            }

            if (typeof(T) == typeof(int))
                return (T)Convert.ChangeType(-1, typeof(T));

            return default(T);
        }

        private IPXV_Document GetActiveDocument(string handle)
        {
            // Returns null when no tab is selected. A missing handle throws, and the callers log
            // the exception.
            return ((PdfTabItem)_pdfTabControls[handle].SelectedItem)?.DocumentRenderer.Document;
        }



        private DocumentPosition GetDocumentPosition(IPXV_Document document)
        {
            var activeTextSelection = document.ActiveSel as IPXV_TextSelection;
            if (activeTextSelection != null)
            {
                activeTextSelection.GetCaretPos(out uint pageIndex, out uint lineIndex, out uint charIndex);

                // A component equal to `uint.MaxValue` means the selection has no caret, so null
                // is returned.
                if (pageIndex < uint.MaxValue && lineIndex < uint.MaxValue && charIndex < uint.MaxValue)
                    return new DocumentPosition((int)pageIndex, (int)lineIndex, (int)charIndex);
            }

            return null;
        }

        private enum ConvertIndexRoundDirection
        {
            Floor,
            Ceil
        }

        /// <summary>
        /// Builds the character map from the whole document text on every call. Position k of the
        /// map holds the ligature index of plain character k. Floor returns the first plain index
        /// mapped to `index`, Ceil the last, and -1 if none is mapped.
        /// </summary>
        private int ConvertIndexLigatureToNonLigature(DocumentTextInfo documentTextInfo, int index, ConvertIndexRoundDirection convertIndexRoundDirection)
        {
            List<int> dictionary = LigaturesHelper.CreateCharacterMapAdvanced(documentTextInfo.TextWithLigatures, documentTextInfo.Text);
            int result;
            if (convertIndexRoundDirection == ConvertIndexRoundDirection.Floor)
                result = dictionary.FindIndex(i => i == index);
            else
                result = dictionary.FindLastIndex(i => i == index);
            return result;
        }

        private int ConvertIndexNonLigatureToLigature(DocumentTextInfo documentTextInfo, int index)
        {
            List<int> dictionary = LigaturesHelper.CreateCharacterMapAdvanced(documentTextInfo.TextWithLigatures, documentTextInfo.Text);
            // A direct lookup in the map, so `index` must lie within the plain text's range.
            return dictionary[index];
        }
    }
}
