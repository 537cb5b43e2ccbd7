using System;
using System.IO;
using System.Net;
using System.Threading;
using NAudio.Wave;
using WeldaVio.Helpers;

namespace WeldaVio.TTS
{
    /// <summary>
    /// Plays one MP3 or WAVE clip. Play blocks until the clip ends or Stop is called, raising
    /// PlaybackStarted when sound begins and PlaybackStopped when it ends.
    /// </summary>
    public class AudioPlayer : IDisposable
    {
        private readonly WaveStream _reader;
        private WaveOutEvent _waveOut;
        private readonly ManualResetEvent _stopped = new ManualResetEvent(false);

        public PlaybackState State { get; private set; } = PlaybackState.Stopped;
        public bool IsCancelled { get; private set; }

        public event EventHandler<EventArgs> PlaybackStarted;
        public event EventHandler<EventArgs> PlaybackStopped;

        /// <summary>
        /// Position of playback in seconds.
        /// </summary>
        public double CurrentTime
        {
            get { return _reader.CurrentTime.TotalSeconds; }
        }

        public AudioPlayer(Stream stream, Codec codec)
        {
            // Any codec other than MP3 is read as WAVE.
            _reader = codec == Codec.MP3 ? (WaveStream)new Mp3FileReader(stream) : new WaveFileReader(stream);
        }

        /// <summary>
        /// Fetches the clip (MP3, as the service serves it) before playing.
        /// </summary>
        public AudioPlayer(Uri uri)
            : this(Fetch(uri), Codec.MP3)
        {
        }

        private static Stream Fetch(Uri uri)
        {
            if (uri.IsFile)
                return new MemoryStream(File.ReadAllBytes(uri.LocalPath));

            // A web clip is copied whole into memory, so the response can be closed before the
            // reader uses the stream.
            using (var response = WebRequestFactory.CreateWebRequest(uri.ToString()).GetResponse())
            using (var input = response.GetResponseStream())
            {
                var memory = new MemoryStream();
                input.CopyTo(memory);
                // Rewinds the copy; without this the reader would start at the end of the data.
                memory.Position = 0;
                return memory;
            }
        }

        public void Play()
        {
            // Stop called before Play cancels the clip: nothing is played, but PlaybackStopped is
            // still raised.
            if (IsCancelled)
            {
                PlaybackStopped?.Invoke(this, null);
                return;
            }

            _waveOut = new WaveOutEvent();
            // NAudio raises this when the clip ends or is stopped; setting the event releases the
            // wait below.
            _waveOut.PlaybackStopped += (sender, e) => _stopped.Set();
            _waveOut.Init(_reader);
            _waveOut.Play();
            State = PlaybackState.Playing;
            PlaybackStarted?.Invoke(this, null);

            _stopped.WaitOne();

            State = PlaybackState.Stopped;
            PlaybackStopped?.Invoke(this, null);
        }

        public void Stop()
        {
            IsCancelled = true;
            if (_waveOut != null)
                _waveOut.Stop();
            else
                _stopped.Set();
        }

        public void Dispose()
        {
            _waveOut?.Dispose();
            _reader.Dispose();
        }
    }
}
