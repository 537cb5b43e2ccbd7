/*
 * Bundles one text-to-speech outcome with the url, voice, prosody rate and text it came from; the
 * constructor sets all five properties at once.
 */
using System.Collections.Generic;

namespace WeldaVio.TTS
{
    /// <summary>
    /// Holds the result of a TTS transaction
    /// </summary>
    public class TTSCachedResult
    {
        public string Url { get; set; }
        public string Voice { get; set; }
        public int ProsodyRate { get; set; }
        public List<TTSMark> Marks { get; set; }
        public string Text { get; set; }
        public TTSCachedResult(string url, string voice, string text, int prosodyRate, List<TTSMark> Marks)
        {
            this.Url = url;
            this.Voice = voice;
            this.Text = text;
            this.ProsodyRate = prosodyRate;
            // The list reference is kept, not copied, so callers share it.
            this.Marks = Marks;
        }
    }
}
