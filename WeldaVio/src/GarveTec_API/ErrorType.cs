/*
 * Holds an error string and its correction, with an optional word-start flag and an enabled
 * switch, and renders them as colon-separated text.
 */
namespace WeldaVio.GarveTec_API {
    [System.Serializable]
    public class ErrorType {
        public string Error { get; set; }
        public string Correct { get; set; }
        public bool? WordStart { get; set; }
        public bool Enabled { get; set; }

        public ErrorType(string error, string correct, bool? wordStart, bool enabled) {
            Error = error;
            Correct = correct;
            WordStart = wordStart;
            Enabled = enabled;
        }

        public override string ToString() {
            return Error + ":" + Correct;
        }

        public string ToString(bool withWordStart) {
            string str = Error + ":" + Correct;
            // A null WordStart is written as "1" and only an explicit false gives "0", so "ab" and
            // "cd" with no flag become "ab:cd:1".
            if (withWordStart) str += ":" + (WordStart == false ? "0" : "1");
            return str;
        }
    }
}
