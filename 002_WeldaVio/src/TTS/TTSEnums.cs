using CSCore.SoundOut;

namespace WeldaVio.TTS
{
    /// <summary>
    /// Names here take precedence over same-named types from the imported CSCore.SoundOut
    /// namespace.
    /// </summary>
    public enum PlaybackState
    {
        Loading,
        Playing,
        Stopped
    }

    public enum Codec
    {
        MP3, 
        WAVE
    }

    public enum ReadLetterType
    {
        Name,
        Sound
    }
}
