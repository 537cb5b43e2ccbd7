using System.Media;
using System.IO;

namespace WeldaVio.TTS
{
    public class MediaPlayer
    {
        private SoundPlayer _soundPlayer;
        public MediaPlayer()
        {
            _soundPlayer = new SoundPlayer();
        }

        public MediaPlayer(byte[] buffer)
        {

            // Writable so Play(byte[]) can overwrite it; its size stays fixed.
            MemoryStream ms = new MemoryStream(buffer, true);
            _soundPlayer = new SoundPlayer(ms);
        }
        public void Play()
        {
            _soundPlayer.Play();
        }
        /// <summary>
        /// Needs the buffer constructor; a wave longer than the first one cannot fit.
        /// </summary>
        public void Play(byte[] buffer)
        {
            _soundPlayer.Stream.Seek(0, SeekOrigin.Begin);
            _soundPlayer.Stream.Write(buffer, 0, buffer.Length);
            // The player keeps the sound it loaded first; loading again from the start takes
            // the new wave.
            _soundPlayer.Stream.Seek(0, SeekOrigin.Begin);
            _soundPlayer.Load();
            _soundPlayer.Play();
        }
    }
}
