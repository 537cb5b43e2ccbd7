using System;

namespace WeldaVio.TTS
{
    /// <summary>
    /// Speech synthesis failed; the message is the service's error code.
    /// </summary>
    public class TTSException : Exception
    {
        public TTSException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The text was longer than the service synthesizes in one request.
    /// </summary>
    public class TextLengthExceededTTSException : TTSException
    {
        public TextLengthExceededTTSException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// No sound file is embedded for the letter in the voice.
    /// </summary>
    public class MissingLetterSoundFileException : Exception
    {
        public MissingLetterSoundFileException() : base("No sound file for the letter")
        {
        }
    }
}
