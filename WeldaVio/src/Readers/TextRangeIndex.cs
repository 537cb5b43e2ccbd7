namespace WeldaVio.Readers
{
    /// <summary>
    /// Where one PowerPoint text frame starts in the text the reader built from all frames, and
    /// whether it holds the caret.
    /// </summary>
    public class TextRangeIndex
    {
        public int StartIndex { get; private set; }
        public object TextRange { get; private set; }
        public bool HasCaret { get; private set; }
        public int CaretIndex { get; private set; }

        public TextRangeIndex(int startIndex, object textRange, bool hasCaret, int caretIndex)
        {
            StartIndex = startIndex;
            TextRange = textRange;
            HasCaret = hasCaret;
            CaretIndex = caretIndex;
        }
    }
}
