/*
 * Pairs an audio path with its text and speechmarks, all settable properties.
 */
using System.Collections.Generic;

namespace WeldaVio.TTS
{
    public class TTSResult
    {
        public string Path { get; set; }
        public List<TTSMark> Marks { get; set; }

        public string Text { get; set; }
    }
}
