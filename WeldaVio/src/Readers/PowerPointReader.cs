/*
 * Reads and edits the text of a PowerPoint window through its late-bound object model. The
 * constructor walks the window's children to find the editing pane, gets the Application object
 * from it through accessibility, and calls ParseDocument. ParseDocument joins the text of every
 * text-framed shape on every slide into one cached string, with ".\n" after each. It also records
 * where each shape's text starts and where the caret sits. The read members return these cached
 * strings. The edit members re-parse, map a global offset to the frame that holds it, act on that
 * frame's 1-based characters, and re-parse so the cache follows the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WeldaVio.GarveTec_API;

namespace WeldaVio.Readers
{
    public class PowerPointReader : Reader
    {
        /// <summary>
        /// Late-bound Application object. It is null when no pane or object was found, and then the
        /// public members return -1, 0, null or false, or do nothing.
        /// </summary>
        private object _powerPointApp;
        /// <summary>
        /// Callback shape for EnumChildWindows; the handle that was found travels back to the
        /// caller through the by-ref lParam.
        /// </summary>
        public delegate bool EnumChildCallback(IntPtr hWnd, ref IntPtr lParam);

        /// <summary>
        /// Called with OBJID_NATIVEOM to obtain the native object model behind the pane window.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Oleacc.dll")]
        private static extern int AccessibleObjectFromWindow(IntPtr hWnd, uint dwObjectID, byte[] riid, out IPowerPointWindow ptr);

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        public static extern bool EnumChildWindows(IntPtr hWndParent, EnumChildCallback lpEnumFunc, ref IntPtr lParam);

        /// <summary>
        /// Built from the last parse, not read live: the start of the frame marked HasCaret plus
        /// the caret's offset inside it. For example, a frame starting at 20 with caret index 4
        /// gives 24.
        /// </summary>
        public override int SelectionStart
        {
            get
            {
                if (_powerPointApp == null) { return -1; }
                var focusFrame = _textFrameIndices.Where(x => x.HasCaret).FirstOrDefault();
                if (focusFrame == null) { return -1; }
                return focusFrame.StartIndex + focusFrame.CaretIndex;
            }
        }
        public override int SelectionEnd
        {
            get
            {
                if (_powerPointApp == null) { return -1; }
                object textRange = this.GetRange();
                if (textRange == null) { return -1; }
                try
                {
                    // Adds the live selection length to the cached start, so a start of 24 and a
                    // length of 3 give 27; any failure yields -1.
                    int length = (int)BindingWrapper.GetProperty(textRange, "Length");
                    return SelectionStart + length;
                }
                catch (Exception)
                {
                    return -1;
                }
            }
        }

        private int _caretPosition;
        private string _text;
        /// <summary>
        /// Text of all earlier frames plus the caret frame's text up to the caret, extended by
        /// _addedIndex characters.
        /// </summary>
        private string _preCaretText;
        private string _postCaretText;
        /// <summary>
        /// Extra characters past the caret to include in _preCaretText; it is only nonzero while
        /// CharactersToWordDelimiter is probing.
        /// </summary>
        private int _addedIndex;
        /// <summary>
        /// One entry per text-framed shape, in slide and shape order, so StartIndex rises along the
        /// list and LastOrDefault picks the frame holding an offset.
        /// </summary>
        private List<TextRangeIndex> _textFrameIndices = new List<TextRangeIndex>();

        public PowerPointReader(IntPtr hWnd)
            : base(hWnd)
        {
            // Set before the window lookup, so it is true even when no application object is
            // found.
            _hasCursor = true;

            IntPtr powerPointWindow = IntPtr.Zero;
            EnumChildCallback ipc = new EnumChildCallback(EnumChildProc);
            // The found handle comes back through powerPointWindow, which stays zero if no child
            // has a matching class.
            EnumChildWindows(_hWnd, ipc, ref powerPointWindow);

            if (powerPointWindow != IntPtr.Zero)
            {
                _powerPointApp = GetApplication(powerPointWindow);
                if (_powerPointApp != null)
                {
                    ParseDocument();
                }
            }
        }

        /// <summary>
        /// A "mdiClass" child is recorded but enumeration goes on; a "paneClassDC" child is
        /// recorded and stops it. The pane wins when present, otherwise the last mdiClass seen is
        /// kept.
        /// </summary>
        private static bool EnumChildProc(IntPtr hWndChild, ref IntPtr lParam)
        {
            StringBuilder buf = new StringBuilder(128);
            Interop.WinApi.GetClassName(hWndChild, buf, 128);
            var className = buf.ToString();

            if (className == "mdiClass")
            {
                lParam = hWndChild;
                return true;
            }
            if (className == "paneClassDC")
            {
                lParam = hWndChild;
                return false; // we found the classname we are looking for
            }

            return true;
        }

        private object GetApplication(IntPtr hPowerPointWindow)
        {
            try
            {
                Guid guid = new Guid("{00020400-0000-0000-C000-000000000046}");
                IPowerPointWindow powerPointWindow;
                // A non-negative HRESULT means success; the Application property is then read by
                // reflection. Any exception yields null.
                int hr = AccessibleObjectFromWindow(hPowerPointWindow, /*OBJID_NATIVEOM*/0xfffffff0, guid.ToByteArray(), out powerPointWindow);

                if (hr >= 0)
                {
                    object app = powerPointWindow.GetType().InvokeMember("Application",
                        System.Reflection.BindingFlags.GetProperty, null, powerPointWindow, null);

                    return app;
                }
            }
            catch (Exception)
            {
                
            }
            return null;
        }

        /// <summary>
        /// First shape of the active window's selection (ShapeRange items are 1-based); null when
        /// there is no shape selection or any call throws.
        /// </summary>
        private object GetShape()
        {
            if (_powerPointApp == null) { return null; }
            try
            {
                object activeWindow = BindingWrapper.GetProperty(_powerPointApp, "ActiveWindow");
                object selection = BindingWrapper.GetProperty(activeWindow, "Selection");
                object shapeRange = BindingWrapper.GetProperty(selection, "ShapeRange");
                return BindingWrapper.GetProperty(shapeRange, "Item", 1);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Text range of the current selection; the property throws when the selection holds no
        /// text, which yields null.
        /// </summary>
        private object GetRange()
        {
            if (_powerPointApp == null) { return null; }
            try
            {
                object activeWindow = BindingWrapper.GetProperty(_powerPointApp, "ActiveWindow");
                object selection = BindingWrapper.GetProperty(activeWindow, "Selection");
                return BindingWrapper.GetProperty(selection, "TextRange");
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The caches are reset first. If an exception stops the parse, _text keeps what was built
        /// so far and _preCaretText and _postCaretText keep whatever they held when it stopped.
        /// </summary>
        private void ParseDocument()
        {
            if (_powerPointApp == null) { return; }
            _text = "";
            _preCaretText = "";
            _postCaretText = "";
            _textFrameIndices.Clear();
            try
            {
                object activePresentation = BindingWrapper.GetProperty(_powerPointApp, "ActivePresentation");
                object slides = BindingWrapper.GetProperty(activePresentation, "Slides");
                var slideCount = (int)BindingWrapper.GetProperty(slides, "Count");
                // Fetched once and compared with == against each shape to find the frame that
                // holds the caret.
                var shape = GetShape();
                for (int i = 1; i <= slideCount; i++)
                {
                    object slide = BindingWrapper.GetProperty(slides, "Item", i);
                    object shapes = BindingWrapper.GetProperty(slide, "Shapes");
                    var shapeCount = (int)BindingWrapper.GetProperty(shapes, "Count");
                    for (int j = 1; j <= shapeCount; j++)
                    {
                        object s = BindingWrapper.GetProperty(shapes, "Item", j);
                        if ((MsoTriState)BindingWrapper.GetProperty(s, "HasTextFrame") == MsoTriState.msoTrue)
                        {
                            object textFrame = BindingWrapper.GetProperty(s, "TextFrame");
                            object textRange = BindingWrapper.GetProperty(textFrame, "TextRange");
                            var textRangeText = (string)BindingWrapper.GetProperty(textRange, "Text");

                            var hasCaret = false;
                            int caretIndex = -1;
                            if (shape == s)
                            {
                                hasCaret = true;
                                // TextRange.Start is 1-based, so Start 5 gives caretIndex 4; with
                                // 20 characters already in _text, _caretPosition becomes 24.
                                caretIndex = (int)BindingWrapper.GetProperty(GetRange(), "Start") - 1;
                                _caretPosition = caretIndex + _text.Length;
                                // If caretIndex + _addedIndex runs past the frame's text,
                                // Substring throws and the parse ends with _preCaretText still "",
                                // which CharactersToWordDelimiter uses to detect the frame's end.
                                _preCaretText = _text + textRangeText.Substring(0, caretIndex + _addedIndex);
                            }
                            // StartIndex is the length of _text before this frame is appended, so
                            // the offsets index into _text before FixNewlines.
                            _textFrameIndices.Add(new TextRangeIndex(_text.Length, textRange, hasCaret, caretIndex));

                            // The two-character ".\n" joiner means the next frame starts at this
                            // start plus text length plus 2.
                            _text += textRangeText + ".\n";
                        }
                    }
                }
                // With no caret frame _preCaretText is "", so all of _text goes here.
                _postCaretText = _text.Substring(_preCaretText.Length);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Grows _addedIndex and re-parses until the last character of the pre-caret text is a
        /// separator. The document is then parsed again with _addedIndex back at 0, so later
        /// reads see the text at the real caret.
        /// </summary>
        public override int CharactersToWordDelimiter()
        {
            if (_powerPointApp == null) { return 0; }

            var text = FixNewlines(_preCaretText);
            // Empty pre-caret text, for example when no shape has the caret, has no word.
            if (text == "") { return 0; }
            char[] arr = text.ToCharArray();
            char ch = arr.ElementAt(arr.Length - 1);
            // With _addedIndex 0 the first check is the character just before the caret; if it is
            // a separator the result is -1.
            _addedIndex = 0;

            bool notFound = true;
            while (notFound)
            {
                for (int i = 0; i < Separators.AllSeparators.Length; i++)
                {
                    if (ch == Separators.AllSeparators.ElementAt(i))
                    {
                        notFound = false;
                        // The result counts characters from the caret up to the separator. For
                        // example, with a separator two characters after the caret, the loop
                        // reaches _addedIndex 3 and returns 2.
                        int result = _addedIndex - 1;
                        if (_addedIndex != 0)
                        {
                            _addedIndex = 0;
                            ParseDocument();
                        }
                        return result;
                    }
                }

                _addedIndex++;

                ParseDocument();

                text = FixNewlines(_preCaretText);
                // Empty text here means the probe ran past the end of the caret frame, so the
                // characters up to that end are reported.
                if (text == "")
                {
                    int backupResult = _addedIndex;
                    _addedIndex = 0;
                    ParseDocument();
                    return backupResult;
                }
                arr = text.ToCharArray();
                ch = arr.ElementAt(arr.Length - 1);
            }
            return _addedIndex - 2;
        }

        /// <summary>
        /// Scans the pre-caret text backwards and returns the text after the nearest sentence
        /// separator that comes before at least one non-separator character. It also moves the
        /// caret back to that point.
        /// </summary>
        public override string ReadLastSentence()
        {
            if (_powerPointApp == null) { return null; }

            var text = FixNewlines(_preCaretText);
            // No shape selected for text editing leaves no text before the caret.
            if (text == "") { return null; }
            char[] arr = text.ToCharArray();
            char ch = arr.ElementAt(arr.Length - 1);
            int wordStart = 0;

            var seps = Separators.AllSeparators;

            var notFound = false;
            var deeperCheck = false;
            int scannedCount = 0;
            for (int i = arr.Length - 1; i >= 0; i--)
            {
                scannedCount += 1;
                ch = arr.ElementAt(i);

                var sameCount = 0;

                for (int k = 0; k < Separators.SentenceSeparators.Length; k++)
                {
                    if (ch == Separators.SentenceSeparators.ElementAt(k))
                    {
                        // A sentence separator only ends the scan once a non-separator has been
                        // seen, so trailing punctuation right before the caret is skipped over.
                        if (notFound)
                        {
                            deeperCheck = true;
                            wordStart = i;
                            break;
                        }
                    }
                }
                if (deeperCheck)
                {
                    break;
                }

                // notFound turns true when ch differs from every escaped separator, that is, when
                // ch is not a separator.
                for (int j = 0; j < Separators.AllSeparatorsEscaped.Length; j++)
                {
                    if (ch != Separators.AllSeparatorsEscaped.ElementAt(j))
                    {
                        sameCount += 1;
                        if (sameCount == Separators.AllSeparatorsEscaped.Length)
                        {
                            notFound = true;
                        }
                    }
                }
            }

            var word = "";
            var incremented = 0;
            // When no sentence separator stopped the scan, wordStart is still 0 and the first
            // character is kept if it is not a separator.
            ch = arr.ElementAt(wordStart);

            for (int j = 0; j < Separators.AllSeparatorsEscaped.Length; j++)
            {
                if (ch != Separators.AllSeparatorsEscaped.ElementAt(j))
                {
                    incremented += 1;
                    if (incremented == Separators.AllSeparatorsEscaped.Length)
                    {
                        word += arr.ElementAt(wordStart);
                        scannedCount += 1;
                    }
                }
            }

            for (int i = wordStart + 1; i < arr.Length; i++)
            {
                word += arr.ElementAt(i);
            }

            // Moves back from the selection end by scannedCount - 1. For text ending "Hi. Yo",
            // with '.' a sentence separator, four characters are scanned, word is " Yo", and the
            // caret moves back 3.
            SetCursorPosition(GetCursorPosition() - (scannedCount-1));


            return word;
        }

        public override string ReadToCaret()
        {
            if (_powerPointApp == null) { return null; }
            return FixNewlines(_preCaretText);
        }

        /// <summary>
        /// Includes the ".\n" joiners of the caret frame and all later frames.
        /// </summary>
        public override string ReadFromCaret()
        {
            if (_powerPointApp == null) { return null; }
            return FixNewlines(_postCaretText);
        }

        /// <summary>
        /// Read live from the current selection, not from the cache.
        /// </summary>
        public override string ReadSelection()
        {
            if (_powerPointApp == null) { return null; }
            try
            {
                return FixNewlines((string)BindingWrapper.GetProperty(GetRange(), "Text"));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override string ReadAll()
        {
            if (_powerPointApp == null) { return null; }
            return FixNewlines(_text);
        }

        /// <summary>
        /// Returns the end of the selection, not its start.
        /// </summary>
        public override int GetCursorPosition()
        {
            if (_powerPointApp == null) { return -1; }
            return SelectionEnd;
        }

        public override void SetCursorPosition(int index)
        {
            if (_powerPointApp == null) { return; }
            try
            {
                ParseDocument();
                // The parse just above makes the offsets current. An index that falls in the ".\n"
                // gap maps to the preceding frame, past its text.
                TextRangeIndex textRangeIndex = _textFrameIndices.Where(x => x.StartIndex <= index).LastOrDefault();
                if (textRangeIndex == null) { return; }

                // Three Parent steps go from the stored text range up to the slide, which is
                // selected before its characters are.
                object textRange = BindingWrapper.GetProperty(textRangeIndex.TextRange, "Parent");
                object shape = BindingWrapper.GetProperty(textRange, "Parent");
                object slide = BindingWrapper.GetProperty(shape, "Parent");
                BindingWrapper.InvokeMethod(slide, "Select");

                // Global offset to 1-based frame position: index 24 in a frame starting at 20
                // gives Characters(5, 0), an empty range whose selection places the caret there.
                int localIndex = index - textRangeIndex.StartIndex + 1;
                object range = BindingWrapper.InvokeMethod(textRangeIndex.TextRange, "Characters", localIndex, 0);
                if (range != null)
                {
                    BindingWrapper.InvokeMethod(range, "Select");
                }
                // Re-parsing records the new caret frame and offset for the cached members.
                ParseDocument();
            }
            catch (Exception)
            { }
        }

        public override bool HasSelection()
        {
            if (_powerPointApp == null) { return false; }

            try
            {
                // Read live; any failure, including no text selection, counts as no selection.
                return ((int)BindingWrapper.GetProperty(GetRange(), "Length") != 0);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override void SelectText(int startIndex, int length)
        {
            if (_powerPointApp == null) { return; }
            try
            {
                ParseDocument();

                TextRangeIndex startTextRangeIndex = _textFrameIndices.Where(x => x.StartIndex <= startIndex).LastOrDefault();
                TextRangeIndex endTextRangeIndex = _textFrameIndices.Where(x => x.StartIndex <= startIndex + length).LastOrDefault();
                if (startTextRangeIndex == null || endTextRangeIndex == null) { return; }

                // A span whose start and end map to different frames is ignored; only selections
                // inside one frame are made.
                if (startTextRangeIndex != endTextRangeIndex) { return; }

                object textRange = BindingWrapper.GetProperty(startTextRangeIndex.TextRange, "Parent");
                object shape = BindingWrapper.GetProperty(textRange, "Parent");
                object slide = BindingWrapper.GetProperty(shape, "Parent");
                BindingWrapper.InvokeMethod(slide, "Select");

                
                int localStartIndex = startIndex - startTextRangeIndex.StartIndex + 1;
                object range = BindingWrapper.InvokeMethod(startTextRangeIndex.TextRange, "Characters", localStartIndex, length);
                if (range != null)
                {
                    BindingWrapper.InvokeMethod(range, "Select");
                }
                ParseDocument();
            }
            catch (Exception)
            { }
        }

        public override void ClearSelection(SelectionBoundary selectionBoundary)
        {
            try
            {
                var textRange = GetRange();
                if (textRange == null) { return; }

                // Collapses the selection to an empty range at its start, or at one past its last
                // character. For example, length 4 gives Characters(5, 0).
                if (selectionBoundary == SelectionBoundary.Start)
                {
                    textRange = BindingWrapper.InvokeMethod(textRange, "Characters", 1, 0);
                    if (textRange != null)
                    {
                        BindingWrapper.InvokeMethod(textRange, "Select");
                    }
                }
                else
                {
                    var length = (int)BindingWrapper.GetProperty(textRange, "Length");
                    textRange = BindingWrapper.InvokeMethod(textRange, "Characters", length + 1, 0);
                    if (textRange != null)
                    {
                        BindingWrapper.InvokeMethod(textRange, "Select");
                    }
                }
                ParseDocument();
            }
            catch (Exception)
            {
            }
        }

        public override void InsertText(int index, string text)
        {
            if (_powerPointApp == null) { return; }
            try
            {
                ParseDocument();

                TextRangeIndex textRangeIndex = _textFrameIndices.Where(x => x.StartIndex <= index).LastOrDefault();
                if (textRangeIndex == null) { return; }
                int localIndex = index - textRangeIndex.StartIndex + 1;

                // An empty range at the target position, so setting its Text inserts without
                // removing anything.
                object range = BindingWrapper.InvokeMethod(textRangeIndex.TextRange, "Characters", localIndex, 0);

                BindingWrapper.SetProperty(range, "Text", text);

                ParseDocument();
            }
            catch (Exception)
            {
            }
        }

        public override void ReplaceText(int startIndex, int length, string replacement)
        {
            if (_powerPointApp == null) { return; }
            try
            {
                ParseDocument();

                TextRangeIndex textRangeIndex = _textFrameIndices.Where(x => x.StartIndex <= startIndex).LastOrDefault();
                if (textRangeIndex == null) { return; }
                int localStartIndex = startIndex - textRangeIndex.StartIndex + 1;

                // Covers length characters from the mapped position; setting Text swaps them for
                // the replacement.
                object range = BindingWrapper.InvokeMethod(textRangeIndex.TextRange, "Characters", localStartIndex, length);

                BindingWrapper.SetProperty(range, "Text", replacement);

                ParseDocument();
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Pairs are first collapsed so they are not doubled, then every \r becomes \r\n:
        /// "a\r\nb\rc" becomes "a\r\nb\r\nc". A lone \n, as in the ".\n" joiners, is left as is.
        /// </summary>
        private string FixNewlines(string text)
        {
            return text.Replace("\r\n", "\r").Replace("\r", "\r\n");
        }


    }
}
