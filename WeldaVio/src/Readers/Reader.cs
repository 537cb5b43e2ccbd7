/*
 * Reader is a base for reading text around the caret in another window, identified by its handle.
 * Its default reads call ClipboardHelper, it reports no cursor position (-1), and selecting,
 * inserting and replacing text do nothing until a subclass overrides them; subclasses must supply
 * the caret reads. ReadFromWordDelimiter joins the two caret reads into the current word plus the
 * text after it.
 */
using System;
using System.Windows.Automation;

namespace WeldaVio.Readers
{
    public class WordDelimiterText
    {
        public readonly string Text;
        public readonly int CaretIndex;

        public WordDelimiterText(string text, int caretIndex)
        {
            Text = text;
            CaretIndex = caretIndex;
        }
    }

    public abstract class Reader : IReader
    {
        protected IntPtr _hWnd;
        protected bool _hasCursor;

        public Reader(IntPtr hWnd)
        {
            _hWnd = hWnd;
        }

        virtual public string ReadSelection()
        {
            return Helpers.ClipboardHelper.CopySelected(_hWnd);
        }

        virtual public string ReadAll()
        {
            return Helpers.ClipboardHelper.CopyAll();
        }

        abstract public int SelectionStart
        {
            get;
        }

        abstract public int SelectionEnd
        {
            get;
        }

        virtual public int GetCursorPosition()
        {
            return -1;
        }

        virtual public void SetCursorPosition(int index)
        {
        }

        virtual public bool HasSelection()
        {
            // A selection counts as present when ClipboardHelper.CopySelected returns a non-empty
            // string for this window.
            return !String.IsNullOrEmpty(Helpers.ClipboardHelper.CopySelected(_hWnd));
        }

        virtual public void SelectText(int startIndex, int length)
        {
        }

        virtual public void ClearSelection(SelectionBoundary selectionBoundary)
        {
        }

        virtual public void InsertText(int index, string text)
        {
        }

        virtual public void ReplaceText(int startIndex, int length, string replacement)
        {
        }

        abstract public int CharactersToWordDelimiter();
        abstract public string ReadLastSentence();
        abstract public string ReadToCaret();
        abstract public string ReadFromCaret();
        virtual public bool TryParse()
        {
            // Tries the read to the caret, then from the caret, then the selection, stopping at
            // the first non-null result.
            if (this.ReadToCaret() != null)
                return true;

            if (this.ReadFromCaret() != null)
                return true;

            if (this.ReadSelection() != null)
                return true;

            return false;
        }

        public IntPtr HWnd
        {
            get { return _hWnd; }
        }

        public bool HasCursor
        {
            // _hasCursor stays false unless a subclass sets it.
            get { return _hasCursor; }
        }

        /// <summary>
        /// True for readers that can select text in their window, which is what highlighting
        /// needs.
        /// </summary>
        virtual public bool CanSelect
        {
            // Checks the runtime type by reflection: true only when a subclass declares its own
            // SelectText, because the base version does nothing.
            get { return GetType().GetMethod("SelectText").DeclaringType != typeof(Reader); }
        }

        /// <summary>
        /// The text from the start of the word at the caret onwards, with the caret's index in it;
        /// null when the reader cannot read around the caret.
        /// </summary>
        virtual public WordDelimiterText ReadFromWordDelimiter()
        {
            string toCaret = ReadToCaret();
            string fromCaret = ReadFromCaret();
            if (toCaret == null || fromCaret == null)
                return null;

            // The delimiter count is clamped to 0..toCaret.Length. Example: toCaret "the quick
            // br", fromCaret "own fox" and a count of 2 give "brown fox" with CaretIndex 2; a
            // negative count gives just fromCaret with index 0.
            int caretIndex = Math.Min(Math.Max(CharactersToWordDelimiter(), 0), toCaret.Length);
            return new WordDelimiterText(toCaret.Substring(toCaret.Length - caretIndex) + fromCaret, caretIndex);
        }

        virtual public void Test()
        {

        }
    }
}
