/*
 * Declares three plain enums, each numbered from zero in declaration order.
 */
namespace WeldaVio.TTS
{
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
