using System.Linq;
using System.Text;
using WeldaVio.GarveTec_API;

namespace WeldaVio.Helpers
{
    /// <summary>What a typed character ended: nothing, a word, or a word and its sentence.</summary>
    public enum TypingBoundary
    {
        None,
        Word,
        Sentence
    }

    /// <summary>
    /// The text typed since the last sentence ended, as the keyboard hook sees it: tells when a
    /// word or a sentence is finished and which word it was.
    /// </summary>
    public class TypingBuffer
    {
        private readonly StringBuilder _sentence = new StringBuilder();

        /// <summary>The word that the last boundary finished.</summary>
        public string LastWord { get; private set; } = "";

        public TypingBoundary Type(char character)
        {
            if (character == '\b')
            {
                if (_sentence.Length > 0)
                    _sentence.Length--;
                return TypingBoundary.None;
            }

            bool sentenceEnd = Separators.SentenceSeparators.Contains(character);
            if (!sentenceEnd && !Separators.WordSeparators.Contains(character))
            {
                _sentence.Append(character);
                return TypingBoundary.None;
            }

            string text = _sentence.ToString();
            string word = text.Substring(text.LastIndexOfAny(Separators.AllSeparators) + 1);
            _sentence.Append(character);
            if (sentenceEnd)
                _sentence.Clear();
            if (word.Length == 0)
                return sentenceEnd && text.Trim().Length > 0 ? TypingBoundary.Sentence : TypingBoundary.None;
            LastWord = word;
            return sentenceEnd ? TypingBoundary.Sentence : TypingBoundary.Word;
        }

        public void Clear()
        {
            _sentence.Clear();
        }
    }
}
