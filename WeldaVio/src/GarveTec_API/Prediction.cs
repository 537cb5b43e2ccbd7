/*
 * Holds one predicted word together with its error types and a spell-corrected flag, all set once
 * by the constructor and private to change.
 */
namespace WeldaVio.GarveTec_API
{
    public class Prediction
    {
        public string Word { get; private set; }
        public ErrorTypes ErrorTypes { get; private set; }
        public bool IsSpellCorrected { get; private set; }

        public Prediction(string word, ErrorTypes errorTypes, bool isSpellCorrected)
        {
            Word = word;
            ErrorTypes = errorTypes;
            IsSpellCorrected = isSpellCorrected;
        }
    }
}
