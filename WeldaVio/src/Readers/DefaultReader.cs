using System;

namespace WeldaVio.Readers
{
    /// <summary>
    /// The last resort for any window: reads the selection and the whole text through the
    /// clipboard and knows no caret.
    /// </summary>
    public class DefaultReader : Reader
    {
        public DefaultReader(IntPtr hWnd) : base(hWnd)
        {
        }

        public override int SelectionStart
        {
            get { return -1; }
        }

        public override int SelectionEnd
        {
            get { return -1; }
        }

        public override int CharactersToWordDelimiter()
        {
            return 0;
        }

        public override string ReadLastSentence()
        {
            return null;
        }

        public override string ReadToCaret()
        {
            return null;
        }

        public override string ReadFromCaret()
        {
            return null;
        }
    }
}
