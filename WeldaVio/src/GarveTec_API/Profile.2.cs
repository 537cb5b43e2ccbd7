/*
 * Profile collects a user's reading, word-prediction and error-type settings; the constructor
 * creates empty DefaultErrorTypes, CustomErrorTypes and Dictionaries objects so these are never
 * null on a new profile, while flags, strings and ProsodyRate keep their defaults (false, null,
 * 0).
 */
namespace WeldaVio.GarveTec_API
{
    public class Profile
    {
        public bool WordPredictions { get; set; }
        public string WordPredictionsLanguage { get; set; }
        public bool WordPredictionsContextIndependent { get; set; }
        public string ReaderVoice { get; set; }
        public string ReadLetters { get; set; }
        public bool ReadWords { get; set; }
        public bool ReadSentences { get; set; }
        public bool ScreenReader { get; set; }
        public int ProsodyRate { get; set; }
        public ErrorTypes DefaultErrorTypes { get; set; }
        public ErrorTypes CustomErrorTypes { get; set; }
        public AWDictionaries Dictionaries { get; set; }

        public Profile()
        {
            DefaultErrorTypes = new ErrorTypes();
            CustomErrorTypes = new ErrorTypes();
            Dictionaries = new AWDictionaries();
        }
    }
}
