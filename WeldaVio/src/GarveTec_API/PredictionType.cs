/*
 * Distinguishes speech-model predictions (0) from dictionary predictions (1).
 */
namespace WeldaVio.GarveTec_API
{
    public enum PredictionType
    {
        SpeechModel,
        Dictionary
    }
}
