using System.Collections.Generic;

namespace WeldaVio.GarveTec_API
{
    /// <summary>
    /// The error types (phonetic corrections) of a profile or of one prediction.
    /// </summary>
    [System.Serializable]
    public class ErrorTypes : List<ErrorType>
    {
    }
}
