using System;
using System.ServiceModel;
using WeldaVio.Contracts;
using WeldaVio.GarveTec_API;

namespace WeldaVio.Readers
{
    /// <summary>
    /// Reads from WeldaVio's own PDF reader: its window serves IPDFReaderService on a named pipe
    /// that ends with the window handle, and this reader calls it.
    /// </summary>
    public class PDFReaderServiceReader : Reader
    {
        /// <summary>How many characters around the caret a read takes.</summary>
        private const int CharactersAroundCaret = 1000;

        private IPDFReaderService _service;

        public PDFReaderServiceReader(IntPtr hWnd) : base(hWnd)
        {
        }

        private IPDFReaderService Service
        {
            get
            {
                if (_service == null)
                {
                    var binding = new NetNamedPipeBinding { SendTimeout = TimeSpan.FromSeconds(5) };
                    var address = new EndpointAddress("net.pipe://localhost/WeldaVioPDFReaderService/" + _hWnd);
                    _service = new ChannelFactory<IPDFReaderService>(binding, address).CreateChannel();
                }
                return _service;
            }
        }

        public override bool TryParse()
        {
            // Only a window of the PDF reader answers on its pipe; any other throws here.
            if (!Service.IsConnected() || !Service.TryParse())
                return false;
            _hasCursor = Service.HasCursor();
            return true;
        }

        public override int SelectionStart
        {
            get { return Service.GetSelectionStart(); }
        }

        public override int SelectionEnd
        {
            get { return Service.GetSelectionEnd(); }
        }

        public override bool HasSelection()
        {
            return Service.HasSelection();
        }

        public override string ReadSelection()
        {
            return Service.ReadSelection();
        }

        public override string ReadAll()
        {
            return Service.ReadAll();
        }

        public override string ReadToCaret()
        {
            return Service.ReadToCaret(CharactersAroundCaret);
        }

        public override string ReadFromCaret()
        {
            return Service.ReadFromCaret(CharactersAroundCaret);
        }

        public override int GetCursorPosition()
        {
            return Service.GetCursorPosition();
        }

        public override void SetCursorPosition(int index)
        {
            Service.SetCursorPosition(index);
        }

        public override void SelectText(int startIndex, int length)
        {
            Service.SelectText(startIndex, length);
        }

        /// <summary>The reader's window answers whether it can select.</summary>
        public override bool CanSelect
        {
            get { return Service.CanSelect(); }
        }

        public override void ClearSelection(SelectionBoundary selectionBoundary)
        {
            Service.ClearSelection(selectionBoundary);
        }

        public override void InsertText(int index, string text)
        {
            Service.InsertText(index, text);
        }

        public override void ReplaceText(int startIndex, int length, string replacement)
        {
            Service.ReplaceText(startIndex, length, replacement);
        }

        /// <summary>The characters of the word before the caret, back to the last separator.</summary>
        public override int CharactersToWordDelimiter()
        {
            string text = ReadToCaret() ?? "";
            return text.Length - (text.LastIndexOfAny(Separators.AllSeparators) + 1);
        }

        /// <summary>The last sentence before the caret, with its closing punctuation.</summary>
        public override string ReadLastSentence()
        {
            string text = ReadToCaret();
            if (text == null)
                return null;
            int end = text.TrimEnd().Length;
            int start = end > 1 ? text.LastIndexOfAny(Separators.SentenceSeparators, end - 2) + 1 : 0;
            return text.Substring(start, end - start).Trim();
        }
    }
}
