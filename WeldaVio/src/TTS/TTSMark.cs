namespace WeldaVio.TTS
{
    /// <summary>
    /// Provides TTS speechmark information
    /// </summary>
    public class TTSMark
    {
        /// <summary>
        /// Gets or sets character offset within text
        /// </summary>
        public int TextIndex { get; set; }
        /// <summary>
        /// Gets or sets character length within text
        /// </summary>
        public int TextLength { get; set; }
        /// <summary>
        /// Gets or sets offset within audio file
        /// </summary>
        public float AudioTime { get; set; }
        /// <summary>
        /// Gets or sets duration of audio segment associated with speechmark
        /// </summary>
        public float AudioDuration { get; set; } 
    }
}
