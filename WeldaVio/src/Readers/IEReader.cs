/*
 * Reads and edits text in a browser page hosted in a window. The constructor finds the embedded
 * browser child window under the given handle, matches it to a shell window's HTML document
 * (descending into the focused frame), and caches that document, its focused element and the
 * element's kind. Every read and edit then works through a fresh text range made from the
 * document's current selection, widened to the whole focused element and compared against the
 * selection to get caret offsets and text. Caret reads and edits act only when the focused element
 * is an input or textarea. SelectText keeps the last selected range, its start, its length and a
 * shift offset so the next call can move relative to it instead of searching again.
 */
using WeldaVio.Interop;
using WeldaVio.GarveTec_API;
using WeldaVio.mshtml;
using SHDocVw;
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
namespace WeldaVio.Readers
{
    // Internet Explorer Reader
    public class IEReader : Reader
    {
        /// <summary>
        /// Callback shape for EnumChildWindows; returning false from it stops the enumeration, and
        /// the ref parameter carries the found child handle back to the caller.
        /// </summary>
        public delegate bool EnumChildCallback(IntPtr hWnd, ref IntPtr lParam);
        // Enum to match up with those in the mshtml namespace
        private enum ACTIVETYPE
        {
            TYPE_INPUT,
            TYPE_TEXTAREA,
            TYPE_DIV_ELEMENT,
            TYPE_BODY_ELEMENT,
            TYPE_IFRAME_ELEMENT,
            TYPE_TABLE_ELEMENT,
            TYPE_UNKNOWN
        };

        private enum READYSTATE
        {
            STATE_UNINITIALIZED,
            STATE_LOADING,
            STATE_LOADED,
            STATE_INTERACTIVE,
            STATE_COMPLETE
        }

        /// <summary>
        /// The HTML document found by SetDocument, or the document of the innermost focused frame;
        /// null when none matched, which makes most members return -1, null or do nothing.
        /// </summary>
        object _htmlDownLoadedDocument;

        /// <summary>
        /// Focused element read once at construction; reads and caret moves use it, while
        /// InsertText, ReplaceText and the fresh SelectText path re-read the document's
        /// activeElement instead.
        /// </summary>
        object _activeElement;
        ACTIVETYPE _activeType;
        /// <summary>
        /// Static, so it is shared by every IEReader instance; SetDocument sets the per-instance
        /// start to -1 so a new reader does not reuse it before its own first selection.
        /// </summary>
        private static IHTMLTxtRange _lastSelectedWordRange;
        /// <summary>
        /// Start index, selected length and extra end shift of the previous SelectText call; a
        /// start of -1 sends SelectText down the search path instead of the relative-move path.
        /// </summary>
        private int _lastSelectedWordStart;
        private int _lastSelectedWordLength;
        private int _lastNoCharSignsOffset = 0;
        /// <summary>
        /// Win32 enumeration of the child windows of a parent, used to find the browser server
        /// window.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern bool EnumChildWindows(IntPtr hWndParent, EnumChildCallback lpEnumFunc, ref IntPtr lParam);

        #region --- Windows Reflection paraphernalia ---

        /// <summary>
        /// COM IOleWindow declared for interop; casting the document to it gives the window handle
        /// that hosts the document, which is compared with the found child window.
        /// </summary>
        [ComImport]
        [Guid("00000114-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IOleWindow
        {

            void GetWindow(out IntPtr phwnd);

            void ContextSensitiveHelp([In, MarshalAs(UnmanagedType.Bool)] bool fEnterMode);

        }
        /// <summary>
        /// Returned by ReadSelection when the focused element type is the iframe type, instead of
        /// querying the document selection.
        /// </summary>
        private String _frameSelectedText = "";

        #endregion

        #region public properties

        /// <summary>
        /// Offset of the selection start from the start of the focused element, or -1 when there is
        /// no document, no selection text outside input fields, or a COM call fails.
        /// </summary>
        public override int SelectionStart
        {
            get
            {
                // Check that we have a document
                if (_htmlDownLoadedDocument == null)
                    return -1;

                try
                {
                    // Get a range/textrange for def of active element
                    object range = GetRange();
                    // Duplicate this object
                    object textrangeElement = BindingWrapper.InvokeMethod(range, "duplicate", null);
                    // If we already have text in the textarea
                    string TextBeforeCursor = (string)BindingWrapper.GetProperty(range, "text");

                    // Input and textarea elements may report null for a collapsed caret and still
                    // have a valid offset; other elements need selection text.
                    if (TextBeforeCursor == null && (_activeType != ACTIVETYPE.TYPE_INPUT && _activeType != ACTIVETYPE.TYPE_TEXTAREA))
                        return -1;

                    // For an input field "expand textedit" widens the copy to the whole field;
                    // other elements are covered with moveToElementText.
                    if (_activeType == ACTIVETYPE.TYPE_INPUT)
                    {
                        BindingWrapper.InvokeMethod(textrangeElement, "expand", "textedit");
                    }
                    else
                    {
                        BindingWrapper.InvokeMethod(textrangeElement, "moveToElementText", _activeElement);
                    }
                    // Set the end point of character of the entire range object - this gives the whole range initially,
                    // and then we round it down to the start of the chars we've got stored already
                    BindingWrapper.InvokeMethod(textrangeElement, "setEndPoint", "EndToEnd", range);

                    // The copy now runs from the element start to the selection end, so its length
                    // minus the selected length is the start offset.
                    string enDictTextBeforeCursor = (string)BindingWrapper.GetProperty(textrangeElement, "text");
                    int strTextBeforeCursorLength = TextBeforeCursor != null ? TextBeforeCursor.Length : 0;
                    int strEntireDictTextBeforeCursorLength = enDictTextBeforeCursor != null ? enDictTextBeforeCursor.Length : 0;
                    // Example: field text "hello world" with "world" selected gives 11 - 5 = 6.
                    return strEntireDictTextBeforeCursorLength - strTextBeforeCursorLength;
                }
                catch (Exception e)
                {
                    Console.WriteLine("IEReader SelectionStart exception: " + e.Message);
                    return -1;
                }
            }
        }

        /// <summary>
        /// Computed as SelectionStart plus the selected text length, so it repeats all the range
        /// work of SelectionStart.
        /// </summary>
        public override int SelectionEnd
        {
            get
            {
                // Check that we have a document
                if (_htmlDownLoadedDocument == null)
                    return -1;

                try
                {
                    // Get a range/textrange for def of active element
                    object range = GetRange();
                    // Get the text in the range
                    string textSelected = (string)BindingWrapper.GetProperty(range, "text");
                    // Return: start + length
                    return SelectionStart + (textSelected != null ? textSelected.Length : 0);
                }
                catch (Exception e)
                {
                    Console.WriteLine("IEReader SelectionEnd exception: " + e.Message);
                    return -1;
                }
            }
        }

        #endregion

        #region constructor

        /// <summary>
        /// A zero handle, a missing browser child or an unmatched document leaves the reader with
        /// no document and no cursor.
        /// </summary>
        public IEReader(IntPtr hWnd)
            : base(hWnd)
        {
            _hasCursor = false;

            if (hWnd != IntPtr.Zero) // Check that we have a valid HWND
            {
                _htmlDownLoadedDocument = SetDocument();
                if (_htmlDownLoadedDocument != null)
                {
                    _activeElement = GetActiveElement();
                    _activeType = GetActiveElementType();

                    // Only input and textarea elements count as having a cursor; the edit and
                    // caret methods check the same two types.
                    if (_activeType == ACTIVETYPE.TYPE_INPUT || _activeType == ACTIVETYPE.TYPE_TEXTAREA)
                    {
                        _hasCursor = true;
                    }
                    else
                    {
                        _hasCursor = false;
                    }
                }
            }
        }

        #endregion

        #region private implemented methods
        /// <summary>
        /// Enumeration callback; the class name is read into a 128-character buffer and compared
        /// with the browser server window class.
        /// </summary>
        private bool EnumChildProc(IntPtr hWndChild, ref IntPtr lParam)
        {
            StringBuilder className = new StringBuilder(128);
            // Get the class name of this child window.
            WinApi.GetClassName(hWndChild, className, 128);

            String classNameStr = className.ToString();
            if (classNameStr == "Internet Explorer_Server")//this window has successfully managed to embed IE - horray :-)
            {
                lParam = hWndChild;
                // Returning false ends EnumChildWindows at the first matching child, so only the
                // first embedded browser is used.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Succeeds when a document was found or when the shell window scan recorded a URL
        /// containing "pdf".
        /// </summary>
        public override bool TryParse()
        {
            if (_htmlDownLoadedDocument != null || _pdfURL.Contains("pdf"))
                return true;
            return false;
        }

        /// <summary>
        /// Finds the browser child window, then scans all shell windows for one whose HTML document
        /// is hosted in that same window handle, and returns that document or null.
        /// </summary>
        object SetDocument()
        {
            // Resetting here makes the next SelectText start with a text search rather than a move
            // relative to a range from another page or reader.
            _lastSelectedWordStart = -1;
            IntPtr internetExplorerPointer = IntPtr.Zero;
            EnumChildCallback cb = new EnumChildCallback(EnumChildProc);
            EnumChildWindows(_hWnd, cb, ref internetExplorerPointer);

            // No embedded browser child means there is no document to match, so the shell window
            // scan is skipped.
            if (internetExplorerPointer == IntPtr.Zero)
            {
                return null;
            }

            // Get a list of all explorer windows
            ShellWindows allWindows = new ShellWindowsClass();
            // Each shell window is checked in turn; an exception on one window is logged and the
            // scan moves on to the next.
            IEnumerator iEnum = allWindows.GetEnumerator();
            // Interate through explorer windows
            IntPtr hWnd = IntPtr.Zero;
            while (iEnum.MoveNext())
            {
                try
                {
                    // Get COM interface pointer for this window
                    object temp = BindingWrapper.GetProperty(iEnum.Current, "Type");
                    String info = temp.ToString();

                    // Only windows whose Type text contains "HTML-dokument" are treated as HTML
                    // documents; those containing "PDF" only have their URL recorded.
                    if (info.Contains("HTML-dokument"))
                    {
                        // The document's hosting window handle is compared with the child found by
                        // EnumChildWindows to pick the right document among all open windows.
                        object document = BindingWrapper.GetProperty(iEnum.Current, "Document");

                        ((IOleWindow)document).GetWindow(out hWnd);

                        if (hWnd == internetExplorerPointer)
                        {
                            // Documents that have not finished loading are skipped, so a loading
                            // page yields no document.
                            if ((string)BindingWrapper.GetProperty(document, "readyState") == "complete")
                            {
                                String eee = BindingWrapper.GetProperty(document, "activeElement").GetType().Name;
                                // While the focused element is an iframe or frame, the document is
                                // replaced by that frame's own document, so reads work inside the
                                // innermost focused frame.
                                while (eee == "HTMLIFrameClass" || eee == "HTMLFrameElementClass")
                                {
                                    object web = BindingWrapper.GetProperty(document, "activeElement");
                                    document = ((SHDocVw.IWebBrowser2)web).Document;
                                    eee = BindingWrapper.GetProperty(document, "activeElement").GetType().Name;
                                }
                                return document;
                            }
                        }
                    }
                    else if (info.Contains("PDF"))
                    {
                        // Recorded for TryParse and getURLToOpen; a later PDF window in the scan
                        // overwrites an earlier one.
                        _pdfURL = (string)BindingWrapper.GetProperty(iEnum.Current, "LocationURL");
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("IEReader SetDocument exception: " + e.Message);
                    continue;
                }
            }

            return null;
        }
        /// <summary>
        /// Initialised before the constructor body runs, so SetDocument can write it during
        /// construction.
        /// </summary>
        private String _pdfURL = "";
        /// <summary>
        /// Hands out the recorded PDF URL once and clears it, so a second call returns an empty
        /// string.
        /// </summary>
        internal string getURLToOpen()
        {
            String url = "";
            if (_pdfURL != null && _pdfURL.Contains("pdf"))
            {
                url = _pdfURL;
                _pdfURL = "";
            }
            return url;
        }

        /// <summary>
        /// Empties the document selection through the selection object's empty method; the boundary
        /// argument is not used.
        /// </summary>
        public override void ClearSelection(SelectionBoundary selectionBoundary)
        {
            if (_htmlDownLoadedDocument != null)
            {
                object selection;

                selection = BindingWrapper.GetProperty(typeof(IHTMLDocument2), _htmlDownLoadedDocument, "selection");

                if (selection != null)
                {
                    // master function that should do it all
                    BindingWrapper.InvokeMethod(selection, "empty");
                }
            }
        }
        public override int GetCursorPosition()
        {
            return SelectionStart;
        }

        /// <summary>
        /// Creates a new text range from the document's current selection on each call; returns
        /// null when there is no document, no selection object or the COM call throws.
        /// </summary>
        object GetRange()
        {
            object range = null;

            try
            {
                if (_htmlDownLoadedDocument != null)
                {
                    object selection;
                    selection = BindingWrapper.GetProperty(typeof(IHTMLDocument2), _htmlDownLoadedDocument, "selection");
                    if (selection != null)
                    {
                        range = BindingWrapper.InvokeMethod(selection, "createRange");
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("IE_Reader GetRange exception: " + e.Message);
            }

            return range;
        }

        /// <summary>
        /// True only when the selection has text; a collapsed caret yields an empty string and so
        /// false.
        /// </summary>
        public override bool HasSelection()
        {
            string selectedText = ReadSelection();
            return (!String.IsNullOrEmpty(selectedText));
        }

        /// <summary>
        /// Rebuilds the whole field value with the text spliced in at index and writes it over a
        /// range widened to the full element.
        /// </summary>
        public override void InsertText(int index, string text)
        {
            if (_activeType == ACTIVETYPE.TYPE_INPUT || _activeType == ACTIVETYPE.TYPE_TEXTAREA)
            {
                object range = GetRange();
                object tempElement = BindingWrapper.GetProperty(_htmlDownLoadedDocument, "activeElement");
                string docstring = GetValueStringFromElement(_activeType, tempElement);

                if (range != null)
                {
                    if (docstring != null && docstring.Length > 0)
                    {
                        // Example: value "abcd", index 2, text "X" gives front "ab", back "cd" and
                        // a new value "abXcd".
                        string front = docstring.Substring(0, index);
                        string back = docstring.Substring(index);

                        if (_activeType == ACTIVETYPE.TYPE_INPUT)
                        {
                            BindingWrapper.InvokeMethod(range, "expand", "textedit");
                        }
                        else
                        {
                            BindingWrapper.InvokeMethod(range, "moveToElementText", tempElement);
                        }

                        BindingWrapper.SetProperty(range, "text", front + text + back);
                    }
                    else
                    {
                        // An empty field only accepts text at index 0, written into the selection
                        // range as it stands.
                        if (index == 0)
                        {
                            BindingWrapper.SetProperty(range, "text", text);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same rebuild as InsertText, but length characters after startIndex are dropped; negative
        /// arguments do nothing.
        /// </summary>
        public override void ReplaceText(int startIndex, int length, string replacement)
        {
            if (startIndex < 0 || length < 0)
                return;

            if (_activeType == ACTIVETYPE.TYPE_INPUT || _activeType == ACTIVETYPE.TYPE_TEXTAREA)
            {
                object range = GetRange();
                object tempElement = BindingWrapper.GetProperty(_htmlDownLoadedDocument, "activeElement");
                string docstring = GetValueStringFromElement(_activeType, tempElement);

                if (range != null)
                {
                    if (docstring != null && docstring.Length > 0)
                    {

                        // Example: value "hello world", startIndex 6, length 5, replacement
                        // "there" gives "hello " + "there" + "" = "hello there".
                        string front = docstring.Substring(0, startIndex);
                        string back = docstring.Substring(startIndex + length);

                        if (_activeType == ACTIVETYPE.TYPE_INPUT)
                        {
                            BindingWrapper.InvokeMethod(range, "expand", "textedit");
                        }
                        else
                        {
                            BindingWrapper.InvokeMethod(range, "moveToElementText", tempElement);
                        }

                        BindingWrapper.SetProperty(range, "text", front + replacement + back);

                    }
                    else
                    {
                        // An empty field is only written when nothing is to be replaced at
                        // position 0.
                        if (startIndex == 0 && length == 0)
                        {
                            BindingWrapper.SetProperty(range, "text", replacement);
                        }
                    }
                }
            }
        }
        // selects the text from startIndex to +length
        // Select the given text - using fancy find in Range-style.
        public override void SelectText(int startIndex, int length)
        {
            dynamic range = null;
            // A previous selection exists, so the stored range is moved by the distance between
            // the old and new start instead of searching the text again.
            if (_lastSelectedWordStart >= 0)
            {
                try
                {
                    range = _lastSelectedWordRange;
                    // Example: last word at 10 with length 4 and offset 0, new start 20 with
                    // length 5: cursor is 10, the end moves by 10 + 5 - 4 = 11 from 14 to 25 and
                    // the start by 10 to 20.
                    int cursor = startIndex - _lastSelectedWordStart + _lastNoCharSignsOffset;
                    range.moveEnd("character", cursor + length - _lastSelectedWordLength);
                    range.moveStart("character", cursor);
                    // Collapses the range to its start so it can be rebuilt with exactly length
                    // characters from there.
                    range.setEndPoint("EndToStart", range);

                    range.moveEnd("character", length);
                    int skipped = 0;
                    // While the range yields no text, it is slid one character right, sharing the
                    // 200-step cap with the next loop.
                    while (range.Text == null && skipped < 200)
                    {
                        range.moveEnd("character", 1);
                        range.moveStart("character", 1);
                        skipped++;
                    }
                    // skip line breaks and opening parentheses at the start
                    while ((range.Text.Substring(0, 1) == "\r" || range.Text.Substring(0, 1) == "\n" || range.Text.Substring(0, 1) == "(")
                            && skipped < 200)
                    {
                        range.moveEnd("character", 1);
                        range.moveStart("character", 1);
                        skipped++;
                    }
                    // After the skips the range is collapsed again and re-extended from the
                    // adjusted start.
                    range.setEndPoint("EndToStart", range);
                    range.moveEnd("character", length);
                    int lengthOffset = 0;
                    // When the range text is shorter than length, the end is pushed one character
                    // at a time up to ERROR_COUNT times; the count becomes the offset added to the
                    // next relative move.
                    while (range.Text.Length < length && lengthOffset < ERROR_COUNT)
                    {
                        range.moveEnd("character", 1);
                        lengthOffset++;
                    }
                    string now = range.Text;
                    // A leading space or colon means the range sits one position too early, so it
                    // slides right once, and once more if a space still leads.
                    if ((now.StartsWith(" ") || now.StartsWith(":")) && !now.EndsWith(" "))
                    {
                        range.moveEnd("character", 1);
                        range.moveStart("character", 1);
                        now = range.Text;
                        if (now.StartsWith(" ") && !now.EndsWith(" "))
                        {
                            range.moveEnd("character", 1);
                            range.moveStart("character", 1);
                        }
                    }
                    else if (now.EndsWith(" ") && !now.StartsWith(" "))
                    {
                        // A trailing space without a leading one means the range sits too late, so
                        // it slides left once, and once more if needed.
                        range.moveStart("character", -1);
                        range.moveEnd("character", -1);
                        now = range.Text;
                        if (now.EndsWith(" ") && !now.StartsWith(" "))
                        {
                            range.moveStart("character", -1);
                            range.moveEnd("character", -1);
                        }
                    }
                    // Trims the end until the range text is at most the requested length.
                    while (range.Text.Length > length)
                    {
                        range.moveEnd("character", -1);
                    }
                    _lastSelectedWordRange = (IHTMLTxtRange)range;
                    range.select();
                    _lastSelectedWordStart = startIndex;
                    // When the extend loop hit ERROR_COUNT, the offset is dropped so the next
                    // relative move is not skewed by it.
                    if (lengthOffset < ERROR_COUNT)
                    {
                        _lastSelectedWordLength = length + lengthOffset;
                        _lastNoCharSignsOffset = lengthOffset;
                    }
                    else
                    {
                        _lastSelectedWordLength = length;
                        _lastNoCharSignsOffset = 0;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("IE ERROR GettingOLD Range" + Environment.NewLine + e.Message);
                }
            }
            else
            {
                try
                {
                    // Search path: the focused element's text is taken and up to 50 characters
                    // from startIndex are looked up in the page.
                    range = GetRange();
                }
                catch (Exception s)
                {
                    Console.WriteLine("IE Select text ERROR Getting New Range" + Environment.NewLine + s.Message);
                }
                // The value or inner text of the current focused element is what startIndex is
                // measured against.
                object tempElement = BindingWrapper.GetProperty(_htmlDownLoadedDocument, "activeElement");
                string docstring = GetValueStringFromElement(_activeType, tempElement);

                if (docstring != null && docstring.Length > 0 && range != null)
                {
                    // The range is widened to the whole element so moveStart by startIndex lands
                    // on the wanted character.
                    if (_activeType == ACTIVETYPE.TYPE_INPUT)
                    {
                        range.expand("textedit");
                    }
                    else
                    {
                        range.moveToElementText((IHTMLElement)tempElement);
                    }

                    string backupText = range.text;

                    // A startIndex past the end of the text selects nothing.
                    if (startIndex <= backupText.Length)
                    {
                        range.moveStart("character", startIndex);
                        //get up to 50 characters from the start index
                        int start = System.Math.Max(startIndex, 0);
                        // Example: text of 120 characters and startIndex 100 gives count = min(20,
                        // 50) = 20.
                        int count = System.Math.Min((backupText.Length - start), 50);
                        string before = backupText.Substring(start, count);
                        //ignore new lines and carriage return because they are hard to find
                        while (before.StartsWith("\r") || before.StartsWith("\n"))
                            before = before.Substring(1);

                        //verify that the document contains the "before"-text
                        string docBackups = range.Text;
                        // When the moved range does not begin with the expected text, the page is
                        // searched forwards and then backwards with findText.
                        bool isBefore = docBackups.StartsWith(before);
                        //if the searchtext is not at the start of the range
                        if (!isBefore)
                        {
                            //nessesary to create a new range
                            try
                            {
                                // findText moves a fresh selection range onto the first match
                                // within 500 characters forwards; the -500 call below searches
                                // backwards.
                                range = GetRange();
                                //search forwards
                                range.findText(before, 500, 0);
                                docBackups = range.Text;

                                //if we didn't get any hits
                                isBefore = docBackups.StartsWith(before);
                                if (!isBefore)
                                {
                                    range = GetRange();
                                    //search backwards
                                    range.findText(before, -500, 0);
                                    docBackups = range.Text;
                                }
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("Error Using RANGE find  to selct text:" + Environment.NewLine + e.Message);
                            }
                        }
                        //if before was found (and is on top in the range)
                        range.setEndPoint("EndToStart", range);
                        //add the length to the searchstring
                        range.moveEnd("character", length);
                        //Check for trimmed characters at the end of string
                        bool found = false;
                        int decOffset = 0;

                        // The text may not match exactly after characters were trimmed, so the
                        // range is shifted right at most 5 times until its text equals the first
                        // length characters of the found text. A length greater than the found
                        // text selects nothing.
                        while (!found && decOffset < 5)
                        {
                            decOffset++;
                            //if the last part of the before string is equal with the end of range
                            if (before.Length >= length && before.Substring(0, length) == range.Text)
                            {
                                // On a match the range is selected and stored with its start and
                                // length, and the offset is reset, enabling the relative-move path
                                // on the next call.
                                range.select();
                                _lastSelectedWordRange = (IHTMLTxtRange)range;
                                _lastSelectedWordStart = Math.Max(0, startIndex);
                                _lastSelectedWordLength = length;
                                _lastNoCharSignsOffset = 0;
                                found = true;
                            }

                            //correct the selection
                            if (!found)
                            {
                                // No match: slide the whole range one character right and compare
                                // again.
                                range.moveEnd("character", 1);
                                range.moveStart("character", 1);
                            }
                        }
                    }
                }
            }
        }

        // Much like Range object:
        // Sets the cursor on the char at the given index
        public override void SetCursorPosition(int index)
        {
            // Places a collapsed caret index characters from the start of the focused input or
            // textarea; other element types are ignored.
            if (_activeType != ACTIVETYPE.TYPE_INPUT && _activeType != ACTIVETYPE.TYPE_TEXTAREA)
                return;

            try
            {
                object tempRange = GetRange();
                if (tempRange != null)
                {
                    if (_activeType == ACTIVETYPE.TYPE_INPUT)
                    {
                        BindingWrapper.InvokeMethod(tempRange, "expand", "textedit");
                    }
                    else
                    {
                        BindingWrapper.InvokeMethod(tempRange, "moveToElementText", _activeElement);
                    }
                    // move collapses the widened range to its start and moves it index characters,
                    // so index 3 puts the caret after the third character.
                    BindingWrapper.InvokeMethod(tempRange, "move", "character", index);

                    // select the whole lot - the point in front of the char more accurately
                    BindingWrapper.InvokeMethod(tempRange, "select", null);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("IEReader SetCursorPosition exception: " + e.Message);
            }
        }

        // Reads selected text in element - 1 at a time
        public override string ReadSelection()
        {
            // Returns the selected text, null when there is no document or range, or the stored
            // frame text for the iframe element type.
            string selection = null;

            try
            {
                if(_activeType ==  ACTIVETYPE.TYPE_IFRAME_ELEMENT)
                {
                    return _frameSelectedText;
                }

                    if (_htmlDownLoadedDocument != null)
                    {
                        object range = GetRange();

                        if (range != null)
                        {
                            selection = (string)BindingWrapper.GetProperty(range, "text");
                        }
                    }
            }
            catch (Exception e)
            {
                Console.WriteLine("IE Read Selection Exception" + e.Message);
            }
            return selection;
        }
        /// <summary>
        /// Cap on the end-extension loop in SelectText and the test for whether its offset is kept.
        /// </summary>
        const int ERROR_COUNT = 100;
        // Reads the text before the cursor - 1 at a time
        public override string ReadToCaret()
        {
            // Only input and textarea elements are read; other types give null, an empty range
            // text gives "".
            if (_activeType != ACTIVETYPE.TYPE_INPUT && _activeType != ACTIVETYPE.TYPE_TEXTAREA)
            {
                return null;
            }

            try
            {
                object range = GetRange();
                // The duplicate is widened to the whole element and its end set to the selection
                // end, so it spans from the element start up to the end of any selection.
                object tempRange = BindingWrapper.InvokeMethod(range, "duplicate");  //uses the duplicate range to do textselection before the cursor

                if (_activeType == ACTIVETYPE.TYPE_INPUT)
                {
                    BindingWrapper.InvokeMethod(tempRange, "expand", "textedit");
                }
                else
                {
                    BindingWrapper.InvokeMethod(tempRange, "moveToElementText", _activeElement);
                }
                BindingWrapper.InvokeMethod(tempRange, "setEndPoint", "EndToEnd", range);

                string s = (string)BindingWrapper.GetProperty(tempRange, "text");

                if (s == null)
                    return "";

                // Keeps the last 100 characters: a 250-character result returns Substring(150).
                return s.Substring(Math.Max(0, s.Length - 100));
            }
            catch (Exception e)
            {
                Console.WriteLine("IEReader ReadToCaret exception: " + e.Message);
            }

            return null;
        }
        // Reads all text AFTER the cursor - 1 at a time
        public override string ReadFromCaret()
        {
            // Same pattern as ReadToCaret, but the duplicate keeps the element end and takes the
            // selection start, so any selected text is included.
            if (_activeType != ACTIVETYPE.TYPE_INPUT && _activeType != ACTIVETYPE.TYPE_TEXTAREA)
            {
                return null;
            }

            try
            {
                object range = GetRange();
                object tempRange = BindingWrapper.InvokeMethod(range, "duplicate");  //uses the duplicate range to do textselection after the cursor

                if (_activeType == ACTIVETYPE.TYPE_INPUT)
                {
                    BindingWrapper.InvokeMethod(tempRange, "expand", "textedit");
                }
                else
                {
                    BindingWrapper.InvokeMethod(tempRange, "moveToElementText", _activeElement);
                }
                BindingWrapper.InvokeMethod(tempRange, "setEndPoint", "StartToStart", range);

                string s = (string)BindingWrapper.GetProperty(tempRange, "text");

                if (s == null)
                    return "";

                return s;
            }
            catch (Exception e)
            {
                Console.WriteLine("IEReader ReadFromCaret exception: " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Widens the selection range itself to the focused element and returns its text, or null
        /// when the range is missing or a COM call throws.
        /// </summary>
        public override string ReadAll()
        {
            try
            {
                object range = GetRange();
                if (_activeType == ACTIVETYPE.TYPE_INPUT)
                {
                    BindingWrapper.InvokeMethod(range, "expand", "textedit");
                }
                else
                {
                    BindingWrapper.InvokeMethod(range, "moveToElementText", _activeElement);
                }
                return (string)BindingWrapper.GetProperty(range, "text");
            }
            catch (Exception e)
            {
                Console.WriteLine("IEReader ReadAll exception: " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Walks back through sentence separators and returns the text after the last one that is
        /// followed by anything other than separators, without that separator; text with no
        /// separator gives null.
        /// </summary>
        public override string ReadLastSentence()
        {
            try
            {
                string text = ReadAll();

                if (text == null)
                    return null;

                while (true)
                {
                    // Each pass looks at the last remaining separator; if only separators follow
                    // it, the text is cut before it and the search repeats on the earlier part.
                    int sentenceSeparatorStart = text.LastIndexOfAny(Separators.SentenceSeparators);

                    if (sentenceSeparatorStart == -1)
                        break;

                    string possibleSentenceBeginning = text.Substring(sentenceSeparatorStart, text.Length - sentenceSeparatorStart);

                    if (new Regex("[" + Separators.AllSeparatorsEscaped + "]+").Replace(possibleSentenceBeginning, "") != "")
                        return possibleSentenceBeginning.Substring(1); // skip beginning separator

                    text = text.Substring(0, sentenceSeparatorStart);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("IEReader ReadFromCaret exception: " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Counts characters from the caret (or selection start) to the first separator, or to the
        /// end of the text when none follows.
        /// </summary>
        public override int CharactersToWordDelimiter()
        {
            string fc = ReadFromCaret();

            // Example: text after the caret whose first separator is three characters in gives 3.
            int i = fc.IndexOfAny(Separators.AllSeparators);

            if (i == -1)
                i = fc.Length;

            // Will return 0 if cursor is right on the delimiter
            return i;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Reads the document's focused element once; null on failure, which GetActiveElementType
        /// maps to the unknown type.
        /// </summary>
        object GetActiveElement()
        {
            try
            {
                return BindingWrapper.GetProperty(_htmlDownLoadedDocument, "activeElement");
            }
            catch (Exception e)
            {
                Console.WriteLine("IEReader GetActiveElement exception: " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Classifies the focused element by the name of its runtime COM class: exact names for
        /// input and textarea, substring matches for div, body and table.
        /// </summary>
        ACTIVETYPE GetActiveElementType()
        {
            if (_activeElement == null)
                return ACTIVETYPE.TYPE_UNKNOWN;

            string elementName = _activeElement.GetType().Name;

            if (elementName == "HTMLInputElementClass")
            {
                return ACTIVETYPE.TYPE_INPUT;
            }
            else if (elementName == "HTMLTextAreaElementClass")
            {
                return ACTIVETYPE.TYPE_TEXTAREA;
            }
            else if (elementName.Contains("HTMLDivElementClass"))
            {
                return ACTIVETYPE.TYPE_DIV_ELEMENT;
            }
            else if (elementName.Contains("HTMLBodyClass"))
            {
                return ACTIVETYPE.TYPE_BODY_ELEMENT;
            }
            else if (elementName.Contains("Table"))
            {
                return ACTIVETYPE.TYPE_TABLE_ELEMENT;
            }
            else
            {
                return ACTIVETYPE.TYPE_UNKNOWN;
            }
        }

        /// <summary>
        /// Reads value for input and textarea elements and innerText for others; a failed read
        /// returns "", while a null property value is passed on as null.
        /// </summary>
        private string GetValueStringFromElement(ACTIVETYPE elementType, object tempElement)
        {
            String docstring = "";

            try
            {
                if (elementType == ACTIVETYPE.TYPE_INPUT || elementType == ACTIVETYPE.TYPE_TEXTAREA)
                {
                    docstring = (string)BindingWrapper.GetProperty(tempElement, "value");
                }
                else
                {
                    docstring = (string)BindingWrapper.GetProperty(tempElement, "innerText");
                }
            }
            catch (Exception)
            {
            }

            return docstring;
        }

        #endregion

    }
}
