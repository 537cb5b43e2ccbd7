/*
 * Sources a prediction can come from: the speech model or the dictionary.
 */
using System.Collections.Generic;

namespace WeldaVio.Predictions
{
    public enum PredictionType
    {
        SpeechModel,
        Dictionary
    }
}
