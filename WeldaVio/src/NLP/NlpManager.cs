/*
 * Wraps a native NLP library for word predictions and sentence splitting, with a regex splitter as
 * an alternative. Predictions run natively when the language has an offline dictionary and go
 * through the service's API requests otherwise. Native prediction is started lazily, and starting
 * it asks the service to supply abbreviations. Each native query returns an ANSI JSON string that
 * is copied and then released with its matching Free call before the JSON is parsed into result
 * objects.
 */
using WeldaVio.GarveTec_API;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace WeldaVio.NLP {
    public class NlpManager {
        
        /// <summary>
        /// Each pointer returned by GetPredictions or ParseText must be copied before the matching
        /// FreePredictions or FreeParsedText call.
        /// </summary>
        [DllImport("Lib\\nlp.dll")]
        private static extern void InitializePrediction();
        [DllImport("Lib\\nlp.dll")]
        private static extern void UninitializePrediction();
        [DllImport("Lib\\nlp.dll")]
        private static extern void LoadAbbreviations(string abbreviations);
        [DllImport("Lib\\nlp.dll")]
        private static extern void FreeAbbreviations();
        [DllImport("Lib\\nlp.dll")]
        private static extern IntPtr GetPredictions(string dataPath, string locale, string text, string phoneticSpellings, string userDictionary);
        [DllImport("Lib\\nlp.dll")]
        private static extern void FreePredictions();
        [DllImport("Lib\\nlp.dll", EntryPoint = "ParseText")]
        private static extern IntPtr InnerParseText(string text);
        [DllImport("Lib\\nlp.dll")]
        private static extern void FreeParsedText();

        private WeldaVioService _service;
        /// <summary>
        /// Uninitialize clears both flags after UninitializePrediction, and calls FreeAbbreviations
        /// only when prediction was never initialized.
        /// </summary>
        private bool _offlinePredictionInitialized;
        private bool _abbreviationsLoaded;

        public NlpManager(WeldaVioService service) {
            _service = service;
        }
        
        public void Initialize() {
            InitializeOfflinePrediction();
        }

        public void Uninitialize() {
            if (_offlinePredictionInitialized) {
                UninitializePrediction();
                _offlinePredictionInitialized = false;
                _abbreviationsLoaded = false;
            } else if (_abbreviationsLoaded) {
                FreeAbbreviations();
                _abbreviationsLoaded = false;
            }
        }

        /// <summary>
        /// Repeat calls return early. The flag is set before asking the service for abbreviations,
        /// so any call back into this method during that request also returns early.
        /// </summary>
        private void InitializeOfflinePrediction() {
            if (_offlinePredictionInitialized) return;
            InitializePrediction();
            _offlinePredictionInitialized = true;
            _service.SetAbbreviations();
        }

        public bool OfflinePredictionInitialized => _offlinePredictionInitialized;
        
        /// <summary>
        /// Any previously loaded set is freed first. The entries are joined with newlines, so
        /// ["e.g.", "etc."] is passed as "e.g.\netc.". An empty sequence loads an empty string.
        /// </summary>
        public void SetAbbreviations(IEnumerable<string> abbreviations) {
            if (_abbreviationsLoaded) FreeAbbreviations();
            LoadAbbreviations(String.Join("\n", abbreviations));
            _abbreviationsLoaded = true;
        }

        /// <summary>
        /// Returns predictions for the specified error type(s). 
        /// </summary>
        /// <param name="text">The text for which to get predictions</param>
        /// <param name="language">A locale name</param>
        /// <param name="errorTypes">The error types to correct.</param>
        public PredictionResult GetPredictions(string text, string language, List<string> dictionaryEntries = null, ErrorTypes errorTypes = null) {
            // Only languages listed among the offline dictionaries use the native engine. All
            // other languages go through the API with false as the last argument.
            if (WeldaVioService.OfflineContentManager.OfflineDictionaries.Contains(language)) {
                return OfflineGetPredictions(text, language, dictionaryEntries, errorTypes);
            } else {
                return _service.ApiRequests.GetPredictions(text, language, errorTypes, false);
            }
        }

        private PredictionResult OfflineGetPredictions(string text, string language, List<string> dictionaryEntries, ErrorTypes errorTypes) {
            if (!_offlinePredictionInitialized) InitializeOfflinePrediction();
            string userDictionary = "";
            if (dictionaryEntries != null) {
                // Dictionary entries are passed comma-joined. A null list gives an empty string.
                userDictionary = String.Join(",", dictionaryEntries);
            } 
            string phoneticSpellings = "";
            string jsonStr;
            PredictionResult predictionResult;
            JObject jsonPredictionResult;
            JArray dictionaryJsonArray, speechModelJsonArray;
            if (errorTypes != null) {
                foreach (ErrorType et in errorTypes) {
                    // Only enabled types are sent, comma-separated with their word-start digit.
                    // For example, ab→cd with WordStart false and ef→gh with no flag give
                    // "ab:cd:0,ef:gh:1".
                    if (et.Enabled) phoneticSpellings += (phoneticSpellings != "" ? "," : "") + et.ToString(true);
                }
            }
            // A native or marshalling exception is logged and turns into a null result instead of
            // propagating.
            try {
                IntPtr predictions = GetPredictions(WeldaVioService.OfflineContentManager.DictionariesFolder, language, text, phoneticSpellings, userDictionary);
                jsonStr = Marshal.PtrToStringAnsi(predictions);
                FreePredictions();
            } catch (Exception e) {
                Helpers.Logger.LogUnexpected("NlpManager.OfflineGetPredictions() exception: " + e.Message + Environment.NewLine + e.ToString());
                return null;
            }

            // A null or empty reply also yields null, so callers must handle null from both paths.
            if (string.IsNullOrEmpty(jsonStr)) {
                return null;
            }

            predictionResult = new PredictionResult(text);
            jsonPredictionResult = JObject.Parse(jsonStr);

            // The JSON is expected to contain a "dictionary" array of strings and a "speechModel"
            // array of objects.
            dictionaryJsonArray = (JArray)jsonPredictionResult["dictionary"];
            speechModelJsonArray = (JArray)jsonPredictionResult["speechModel"];

            foreach (JToken predictionJson in dictionaryJsonArray) {
                string predictionStr = (string)predictionJson;
                predictionResult.DictionaryPredictions.Add(predictionStr);
            }

            // Each speech-model entry has a "word" and "transforms" such as "ab:cd". Each
            // transform becomes an enabled ErrorType with no word-start flag. The errorTypes
            // parameter is reassigned to a fresh collection per entry, and the Prediction's third
            // argument is true when at least one transform exists.
            foreach (JObject predictionJson in speechModelJsonArray) {
                errorTypes = new ErrorTypes();
                JArray transformsJsonArray = (JArray)predictionJson["transforms"];
                foreach (JToken transformJson in transformsJsonArray) {
                    string transformStr = (string)transformJson;
                    // Only the parts before and after the first colon are used, and a transform
                    // without a colon throws here.
                    string[] transform = transformStr.Split(':');
                    errorTypes.Add(new ErrorType(transform[0], transform[1], null, true));
                }
                predictionResult.SpeechModelPredictions.Add(
                    new Prediction(
                        (string)predictionJson["word"], errorTypes, errorTypes.Count() > 0
                    )
                );
            }
            return predictionResult;
        }

        /// <summary>
        /// Unlike the prediction path, failures here are logged and then rethrown.
        /// </summary>
        public ParsedText ParseText(string text) {
            try {
                IntPtr result = InnerParseText(text);
                string jsonStr = Marshal.PtrToStringAnsi(result);
                FreeParsedText();

                JObject jsonParsedText = JObject.Parse(jsonStr);
                return new ParsedText(
                    jsonParsedText["sentences"].ToObject<IEnumerable<string>>(),
                    (bool)jsonParsedText["lastCharEndsSentence"]
                );
            } catch (Exception e) {
                Helpers.Logger.LogUnexpected("NlpManager.ParseText() exception: " + e.Message + Environment.NewLine + e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Splits on runs of . ? ! : ; plus any following characters that are neither word
        /// characters nor dashes. Because the pattern is a capture group, Split keeps those runs as
        /// separate pieces. For example, "Hi. You" becomes "Hi", ". ", "You", which gives the
        /// sentences "Hi. " and "You".
        /// </summary>
        public ParsedText ParseNonIsoText(string text) {
            List<Sentence> sentences = new List<Sentence>();
            int offset = text.Length - text.Length;
            string pattern = @"([\.\?\!:;]+[^\w\p{Pd}]*)";

            // Split yields empty strings, for example when the text starts with punctuation, so
            // those are dropped before the loop.
            IEnumerable<string> texts = new List<string>(Regex.Split(text, pattern, RegexOptions.Compiled)).Where(s => !string.IsNullOrEmpty(s)).ToList();
            string tempSentence = "";

            foreach (var t in texts) {
                tempSentence = tempSentence + t;
                // A piece with no word character or dash is a punctuation run, so it closes the
                // sentence collected so far.
                if (!Regex.Match(t, @"[\w\p{Pd}]").Success)
                {
                    sentences.Add(new Sentence(offset, tempSentence));
                    offset += tempSentence.Length;
                    tempSentence = "";
                }
            }

            // Trailing text with no closing punctuation still becomes the last sentence.
            if (tempSentence != "")
            {
                sentences.Add(new Sentence(offset, tempSentence));
            }


            //Check if last sentence has end punctuation
            var end = false;
            // The flag is true only when the text is longer than one character, ends in one of . ?
            // ! : ;, and has exactly one trailing non-word, non-dash character. "Hi." gives true
            // because "Hi" has length 2, which equals 3 − 1. "Hi. " and "Hi.." give false.
            if (text.Length > 1)
            {
                var lastChar = text.Substring(text.Length - 1);
                var cleanedText = Regex.Replace(text, @"[^\w\p{Pd}]+$", "");
                if (cleanedText.Length > 0 && cleanedText.Length == text.Length - 1 && Regex.Match(lastChar, @"[\.\?\!:;]").Success)
                {
                    end = true;
                }
            }

            // ParsedText recomputes offsets from the cumulative sentence lengths.
            return new ParsedText(sentences.Select(s => s.Text), end);
        }
    }

    public class ParsedText {
        public readonly ReadOnlyCollection<Sentence> Sentences;
        public readonly bool LastCharEndsSentence;

        /// <summary>
        /// Sentences are assumed to be contiguous, so each offset is the sum of the earlier
        /// lengths. For example, "Hi. " and "You" get offsets 0 and 4.
        /// </summary>
        public ParsedText(IEnumerable<string> sentenceTexts, bool lastCharEndsSentence) {
            int offset = 0;
            var tempSentences = new List<Sentence>();
            foreach (string sentenceText in sentenceTexts) {
                tempSentences.Add(new Sentence(offset, sentenceText));
                offset += sentenceText.Length;
            }
            this.Sentences = tempSentences.ToList().AsReadOnly();
            this.LastCharEndsSentence = lastCharEndsSentence;
        }
    }

    public class Sentence {
        public readonly int Offset;
        public readonly string Text;

        public Sentence(int offset, string text) {
            this.Offset = offset;
            this.Text = text;
        }

        public override string ToString() {
            return Text;
        }
    }

    /// <summary>
    /// These separator characters and patterns match the ones written inline in ParseNonIsoText.
    /// Readable characters are word characters and dash punctuation, and the last pattern also
    /// treats * and ? as readable.
    /// </summary>
    public static class Separators {
        public static readonly char[] SentenceSeparators = { '.', '?', '!', ':', ';'};
        public const string SentenceSeparatorsEscaped = @"\.\?\!:;";
        public const string ReadableCharactersRegex = @"[\w\p{Pd}]";
        public const string NonReadableCharactersRegex = @"[^\w\p{Pd}]";
        public const string NonReadableCharactersMinusWildcardsRegex = @"[^\w\p{Pd}*?]";
    }
}
