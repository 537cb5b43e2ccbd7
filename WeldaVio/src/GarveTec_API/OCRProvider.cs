/*
 * Names the two OCR providers, with ABBYY as 0 and Google as 1.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WeldaVio.GarveTec_API
{
    public enum OCRProvider
    {
        ABBYY,
        Google
    }
}
