/*
 * Splits text into sentences that keep their closing punctuation and following whitespace, each
 * tagged with its character offset in the original string, using the separator sets in Separators;
 * UserInfo separately holds account details, OCR counts and license info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace WeldaVio.GarveTec_API
{
    public class Separators
    {
        public static char[] WordSeparators = new char[] { ' ', ',', '\t', '\r', '\n', '/', '\\', '(', ')', '[', ']', '{', '}' };
        public static char[] SentenceSeparators = new char[] { '.', '?', '!', ':', ';' };
        /// <summary>
        /// These escaped forms are meant for use inside a regex character class, so they can be
        /// joined into one class.
        /// </summary>
        public static string WordSeparatorsEscaped = " ,\t\r\n/\\\\\\(\\)\\[\\]\\{\\}";
        public static string SentenceSeparatorsEscaped = "\\.\\?\\!:;";
        public static string AllSeparatorsEscaped = WordSeparatorsEscaped + SentenceSeparatorsEscaped;

        public static char[] AllSeparators
        {
            get { return WordSeparators.Concat(SentenceSeparators).ToArray(); }
        }
    }

    public class Sentence
    {
        private int _offset;
        private string _text;

        public int Offset
        {
            get { return _offset; }
        }

        public string Text
        {
            get { return _text; }
        }

        public Sentence(int offset, string text)
        {
            _offset = offset;
            _text = text;
        }

        public override string ToString()
        {
            return _text;
        }

        // Get complete sentences with their data structure offsets
        public static List<Sentence> GetSentences(string text)
        {
            var sentences = new List<Sentence>();

            // Trim start from sentence-separators so that no empty sentences 
            // are created.
            var trimmedText = text.TrimStart(Separators.AllSeparators);
            // One separator run is optional word separators, then one or more groups of sentence
            // separators each followed by optional word separators, so ". " or " ?! " is a single
            // run; the capture group makes Regex.Split keep each run as its own token.
            var separatorsRegex = "([" + Separators.WordSeparatorsEscaped + "]*(?:[" + Separators.SentenceSeparatorsEscaped + "]+[" + Separators.WordSeparatorsEscaped + "]*)+)";
            var splitTokens = new List<string>(Regex.Split(trimmedText, separatorsRegex, RegexOptions.Compiled));

            // Offsets count from the original text. Example: "  Hi there. Ok" trims to "Hi there.
            // Ok" at offset 2, splits into "Hi there", ". ", "Ok", and yields (2, "Hi there. ")
            // and (12, "Ok").
            int offset = text.Length - trimmedText.Length;
            string sentence = "";
            foreach (var token in splitTokens)
            {
                sentence += token;
                // Only separator tokens can hold a sentence separator, since the regex matches
                // every one, so a sentence ends right after its separator run.
                if (token.IndexOfAny(Separators.SentenceSeparators) != -1)
                {
                    sentences.Add(new Sentence(offset, sentence));
                    offset += sentence.Length;
                    sentence = "";
                }
            }

            // Trailing text with no closing punctuation still becomes the last sentence.
            if (sentence != "")
                sentences.Add(new Sentence(offset, sentence));

            return sentences;
        }
    }

    public class UserInfo
    {
        public string Username { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public UserOCRRequests OCRRequests { get; set; }
        public LicenseInfo AWLicenseInfo { get; set; }  // WeldaVio license info

        public UserInfo(string username, string name, string email)
        {
            Username = username;
            Name = name;
            Email = email;
            // AWLicenseInfo stays null until set; OCR counts start at 0 of 0.
            OCRRequests = new UserOCRRequests(0, 0);
        }
    }
}
