/*
 * Turns text into speech and plays it, blocking the caller until playback ends. Speak uses the
 * local synthesizer for voices installed offline and otherwise posts the text to the online
 * service, whose results are cached per voice, text and rate. Either result goes to PlayMp3, which
 * loads a URL as MP3 or a local file as WAV, raises the started event with highlight marks, and
 * hands the audio to PlayWaveStream. Stop relies on the shared _waveOut, _waveStream and
 * _cancelled fields: it halts audio already playing, or flags a pending synthesis so its result is
 * dropped.
 */
using WeldaVio.Args;
using WeldaVio.GarveTec_API;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using WeldaVio.Helpers;
using NAudio.Wave;
using Newtonsoft.Json.Linq;

namespace WeldaVio.TTS
{
    /// <summary>
    /// One instance handles one playback at a time; the playing and cancel flags and the event
    /// handler list all belong to the instance.
    /// </summary>
    public class TTS 
    {
        #region Declarations

        private const string TTS_PATH = "/tts/synthesize";
        /// <summary>
        /// Shared by every online request, so the machine cookie added in OnlineSynthesize goes out
        /// with each call.
        /// </summary>
        private readonly CookieContainer _cookieJar = new CookieContainer();
        /// <summary>
        /// Gains one entry per successful online synthesis and is searched front to back, so the
        /// first matching entry wins.
        /// </summary>
        private readonly List<TTSCachedResult> ResponseCache = new List<TTSCachedResult>();

        /// <summary>
        /// True only while PlayWaveStream is in its playback loop; Speak refuses new text while it
        /// is set.
        /// </summary>
        private bool _isPlaying;
        /// <summary>
        /// Cleared at the start of each Speak and set by Stop when nothing is playing, so a
        /// synthesis still in progress gets discarded.
        /// </summary>
        private bool _cancelled;
        private WeldaVioService _service;

        /// <summary>
        /// Assigned during playback so that Stop, called while PlayWaveStream blocks, can reach the
        /// current device and stream.
        /// </summary>
        private DirectSoundOut _waveOut;
        private WaveStream _waveStream;

        private string lastVoice;

        private EventHandlerList Events = new System.ComponentModel.EventHandlerList();
        private string _weldaVioDataFolder;
        /// <summary>
        /// A fixed name, so every offline synthesis writes to the same file in the data folder.
        /// </summary>
        private const string _ivonaTTSFilename = "Synethesized.wav";

        private IvonaTTS _ivonaTTS = new IvonaTTS();

        #endregion

        public TTS(WeldaVioService service)
        {
            _service = service;
            // The data folder is read once here and later receives the offline synthesis output.
            _weldaVioDataFolder = service.ApplicationFolder.ApplicationFolderPath;
        }


        public void Close()
        {
            // Only the local synthesizer is released; cached results and cookies stay in memory.
            _ivonaTTS.Close();
        }

        /// <summary>
        /// Warms up each path in turn: an online request for a fixed voice and word, which also
        /// seeds the cache, then the local synthesizer, then one blocking playback of a built-in
        /// buffer that ends with a stopped event.
        /// </summary>
        public void Initialize()
        {
            // The result is ignored; a network failure only raises the connection error event and
            // yields null.
            OnlineSynthesize("da_mads", "Initialize", 100, true);
            
            _ivonaTTS.Initialize();
            
            var data = new byte[] { 
                0x52,0x49,0x46,0x46,0x26,00,00,00,0x57,0x41,0x56,0x45,0x66,0x6d,0x74,
                0x20,
                0x10,00,00,00,
                0x01, 0x00, 0x01,00,
                0x22,0x56,00,00,
                0x44,0xAC,00,00,
                0x02,00,0x10,00,
                0x64,0x61,0x74,0x61,
                0x02,00,00,00,0xFE,0xFF
            };

            // The buffer is read as a wave file and converted to 22050 Hz, 16-bit mono, the same
            // target format PlayMp3 uses for local files.
            using (MemoryStream stream = new MemoryStream(data))
            {
                WaveFormat waveFormat = new WaveFormat(22050, 16, 1);
                WaveStream reader = new WaveFileReader(stream);
                WaveStream outStream = new WaveFormatConversionStream(waveFormat, reader);
                PlayWaveStream(outStream);
            }
        }
        #region Properties

        /// <summary>
        /// Stays false during synthesis and turns true only once PlayWaveStream has begun setting
        /// up the output device.
        /// </summary>
        public bool IsPlaying { get { return _isPlaying; } }
        #endregion

        #region Public methods
        
        /// <summary>
        /// Synthesizes speech, offline when the voice is installed locally and otherwise through the online service, and plays it.
        /// </summary>
        /// <param name="voice">Voice name of the TTS voice</param>
        /// <param name="text">Text to be synthesized</param>
        /// <returns>An object containing the resulting audio data as well as a list of alignments between the original data and the resulting audio</returns>
        public TTSResult Speak(string voice, string text, int prosodyRate, bool highlight)
        {
            if (_isPlaying)
                return null; // If we're already playing a stream for this instance, return
            lastVoice = voice;

            // Reset here so that a Stop issued during an earlier call does not cancel this one.
            _cancelled = false;

            TTSResult result;
            try
            {
                // Offline voices take priority; the voice model is looked for under
                // VoicesFolder/voice, using the file name OfflineContentHelper gives.
                if (WeldaVioService.OfflineContentManager.OfflineVoices.Contains(voice))
                {
                    var voiceVoxFilename = OfflineContentHelper.GetVoiceVoxFilename(voice);
                    var voiceFolder = Path.Combine(WeldaVioService.OfflineContentManager.VoicesFolder, voice);

                  result = _ivonaTTS.Synthesize(voice, Path.Combine(voiceFolder, voiceVoxFilename), text, prosodyRate,
                        Path.Combine(_weldaVioDataFolder,  _ivonaTTSFilename));
                }
                else
                {
                    result = OnlineSynthesize(voice, text, prosodyRate, highlight);
                }

                // A Stop during the blocking synthesis sets _cancelled, so the finished result is
                // thrown away.
                if (_cancelled)
                    result = null;

                // Null covers cancellation, a connection failure and an error status from the
                // service; in each case listeners still receive a stopped event.
                if (result == null)
                {
                    TriggerPlaybackStopped();
                    return null;
                }
                // Blocks until playback finishes or Stop ends it.
                PlayMp3(result, highlight);
            }
            catch (Exception)
            {
                // Synthesis, JSON parsing and playback errors all end here in null; PlayMp3 has
                // already raised the stopped event for its own failures.
                return null;
            }

            return result;
        }

        /// <summary>
        /// Returns null on a network error, after raising the connection error event, or when the
        /// service reports an error status; other failures, such as malformed JSON or missing
        /// fields, propagate to Speak.
        /// </summary>
        private TTSResult OnlineSynthesize(string voice, string text, int prosodyRate, bool getMarks)
        {
            // Null becomes empty so the cache comparison and the trimming below never throw.
            if (text == null) text = "";
            TTSResult ttsResult;
            var originText = text; // backup of the original text that may be altered below

            // Check if we already have speech synthesized for the exact same text
            foreach (TTSCachedResult result in ResponseCache)
            {
                // The key uses the text before the trailing comma is added, which matches the text
                // stored in the cache.
                if (result.Voice == voice && result.Text == text && result.ProsodyRate == prosodyRate)
                {
                    // A cached entry without marks cannot satisfy a request for marks, so a new
                    // request is made, and a second entry with the same key is added.
                    if (getMarks == false || result.Marks.Count > 0)//If we didn't request marks, or have a cached result with enough marks
                    {
                        // Marks go into a new list, so a caller adding or removing marks leaves
                        // the cached list unchanged.
                        ttsResult = new TTSResult
                        {
                            Text = result.Text,
                            Path = result.Url,
                            Marks = new List<TTSMark>(result.Marks)
                        };
                        return ttsResult; // Return the matching cached result
                    }
                }
            }

            // For example "Hello world  " is sent as "Hello world,"; only the end changes, so mark
            // indexes still point into originText.
            text = text.TrimEnd() + ","; // appending a comma (, does not get read out) to the end of the text

            JObject request = new JObject();
            request.Add("voice", voice);
            request.Add("text", text);
            // Marks is sent as the string "1" or "0", while prosodyRate is sent as a JSON number.
            request.Add("marks", getMarks ? "1" : "0");
            request.Add("prosodyRate", prosodyRate);

            string responseJson = "";

            try
            {
                // Added again on every call; the jar replaces an existing cookie with the same
                // name, path and domain.
                _cookieJar.Add(new Uri("https://garvetec.example"), new Cookie("MID", _service.Configuration.MachineId, "/", "garvetec.example"));


                string url = "https://services.garvetec.example" + TTS_PATH;

                HttpWebRequest httpWebRequest = WebRequestFactory.CreateWebRequest(url, _service.Configuration.SessionId);
                httpWebRequest.Method = "POST";
                httpWebRequest.CookieContainer = _cookieJar;
				httpWebRequest.ContentType = "application/x-www-form-urlencoded";

                if (request != null)
                {
                    // The body is a single form field named parameters, holding the compact JSON,
                    // percent-escaped.
                    string reqText = "parameters=" + Uri.EscapeDataString(request.ToString(Newtonsoft.Json.Formatting.None));

                    byte[] data = Encoding.UTF8.GetBytes(reqText);
                    // Set from the UTF-8 byte count rather than the string length, so text with
                    // non-ASCII characters is sized correctly.
                    httpWebRequest.ContentLength = data.Length;
                    using (Stream reqStream = httpWebRequest.GetRequestStream())
                    {
                        reqStream.Write(data, 0, data.Length);
                    }
                }

                using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    using (Stream responseStream = httpWebResponse.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(responseStream, UTF8Encoding.UTF8))
                        {
                            responseJson = sr.ReadToEnd();
                        }
                    }
                }
            }
            catch (WebException)
            {
                // Speak then also raises the stopped event once it sees null.
                TriggerConnectionError();

                return null;
            }

            JObject response = JObject.Parse(responseJson);

            // Any other status, including none at all, counts as success, and data.url is read
            // next.
            if ((string)response["status"] == "error")
                return null;

            var marks = new List<TTSMark>();
            if (getMarks)
            {
                // Read only when marks were requested; each mark must carry all four fields,
                // otherwise the cast throws.
                JArray jsonMarks = (JArray)response["data"]["marks"];
                foreach (JObject markObject in jsonMarks)
                {
                    TTSMark mark = new TTSMark();
                    mark.TextIndex = (int)markObject["textIndex"];
                    mark.TextLength = (int)markObject["textLength"];
                    mark.AudioTime = (float)markObject["audioTime"];
                    mark.AudioDuration = (float)markObject["audioDuration"];
                    marks.Add(mark);
                }
            }

            ttsResult = new TTSResult
            {
                Path = (string)response["data"]["url"],
                Marks = marks,
                Text = originText
            };

            // The cache keeps the audio URL rather than the audio itself, so a cache hit downloads
            // the audio again in PlayMp3.
            ResponseCache.Add(new TTSCachedResult(ttsResult.Path, voice, originText, prosodyRate, marks));

            return ttsResult;
        }


        /// <summary>
        /// Picks the decoder from the path: a path starting with "http" is downloaded and decoded
        /// as MP3, and any other path is read from disk as WAV. Blocks until playback ends; on
        /// failure it raises the stopped event and rethrows.
        /// </summary>
        public void PlayMp3(TTSResult speech, bool useHighlight)
        {
            // Returns without any event when Stop has already cancelled.
            if (_cancelled) return;

            try
            {
                Stream stream;


                if (speech.Path.StartsWith("http"))
                {
                    // The whole response is buffered in 32768-byte reads before decoding, so
                    // playback waits for the full download.
                    var buffer = new byte[32768];
                    stream = new MemoryStream();
                    int read;

                    var webRequest = WebRequest.Create(speech.Path);
                    using (Stream ws = webRequest.GetResponse().GetResponseStream())
                    {
                        while ((read = (ws.Read(buffer, 0, buffer.Length))) > 0)
                            stream.Write(buffer, 0, read);
                    }
                    stream.Position = 0;

                    // MP3 frames are decoded to PCM so the output device receives uncompressed
                    // audio.
                    _waveStream = WaveFormatConversionStream.CreatePcmStream(new Mp3FileReader(stream));
                }
                else
                {
                    Byte[] bytes;
                    using (FileStream fstream = File.OpenRead(speech.Path))
                    {
                        bytes = File.ReadAllBytes(speech.Path);
                        stream = new MemoryStream(bytes);
                    }
                    stream.Position = 0;

                    // Local audio is converted to 22050 Hz, 16-bit mono, whatever format it was
                    // stored in.
                    WaveFormat waveFormat = new WaveFormat(22050, 16, 1);
                    
                    WaveStream reader = new WaveFileReader(stream);
                    _waveStream = new WaveFormatConversionStream(waveFormat, reader);
                }

                // The started event fires before any audio plays, and only when marks exist and
                // highlighting is on; online results always carry a list, though it may be empty.
                if (speech.Marks != null)
                {
                    if (useHighlight)
                        TriggerPlaybackStarted(CreatePlaybackEventArgs(speech.Marks, speech.Text));
                }

                PlayWaveStream(_waveStream);
                // Closed only after the blocking playback returns.
                stream.Close();
            } catch (WebException)
            {
                // Nothing was played: listeners are told playback stopped, and Speak returns null.
                TriggerConnectionError();
                TriggerPlaybackStopped();
                throw;
            } catch (Exception ex)
            {
                // After logging, the stopped event fires and the rethrown exception reaches the
                // catch in Speak.
                Console.WriteLine("PlayMP3 exception: " + ex.Message);
                TriggerPlaybackStopped();
                throw;
            }
        }

        /// <summary>
        /// Plays a wave stream until it has finished, then notifies that playback has stopped
        /// </summary>
        /// <param name="stream"></param>
        public void PlayWaveStream(WaveStream stream)
        {
            // Blocks the calling thread, polling every 100 ms, and raises the stopped event
            // exactly once on each path out that does not throw.
            using (WaveStream blockAlignedStream = new BlockAlignReductionStream(stream))
            {
                // A new device is created for each call and stored in _waveOut so that Stop can
                // halt it.
                using (_waveOut = new DirectSoundOut())
                {
                    // Checked before _isPlaying is set, so a cancel at this point plays nothing
                    // and raises the stopped event once.
                    if (_cancelled)
                    {
                        TriggerPlaybackStopped();
                        return;
                    }

                    _isPlaying = true;
                    // A failing output device still ends the playing state; PlayMp3 reports the
                    // stop.
                    try
                    {
                        _waveOut.Init(blockAlignedStream);
                        _waveOut.Play();

                        while (_waveOut.PlaybackState != PlaybackState.Stopped) // Keep updating playback state until done playing
                        {
                            // When Stop halts the device, this loop exits within about 100 ms.
                            Thread.Sleep(100);
                        }
                    }
                    finally
                    {
                        _isPlaying = false;
                    }
                }
            }
            // Reached both after normal completion and after Stop ends playback early; an
            // exception from the device skips it.
            TriggerPlaybackStopped();
         }

        public void Stop()
        {
            // While audio plays, stopping the device lets the PlayWaveStream loop exit, and that
            // method then raises the stopped event.
            if (_waveOut != null && _waveOut.PlaybackState != PlaybackState.Stopped)
            {
                _waveOut.Stop();
                _waveStream.Close();
            }
            else
            {
                // When nothing is playing (still synthesizing, or idle), the cancel flag makes
                // Speak and PlayMp3 drop the pending result, and any local synthesis is cancelled.
                _isPlaying = false;
                _cancelled = true;
                _ivonaTTS.CancelSynthesis();
                TriggerPlaybackStopped();
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Static keys index the per-instance EventHandlerList, one key for each event.
        /// </summary>
        private static readonly object EventOnPlaybackStarted = new object();
        private PlaybackEventArgs CreatePlaybackEventArgs(List<TTSMark> marks, string text)
        {
            return new PlaybackEventArgs(marks, text);
        }
        /// <summary>
        /// Handlers run synchronously on the speaking thread, before the audio starts.
        /// </summary>
        private void TriggerPlaybackStarted(PlaybackEventArgs value)
        {
            EventHandler<PlaybackEventArgs> handler = (EventHandler<PlaybackEventArgs>)Events[EventOnPlaybackStarted];
            if (handler != null)
                handler(this, value);
        }

        public event EventHandler<PlaybackEventArgs> OnPlaybackStarted
        {
            add { Events.AddHandler(EventOnPlaybackStarted, value); }
            remove { Events.RemoveHandler(EventOnPlaybackStarted, value); }
        }

        private static readonly object EventOnPlaybackStopped = new object();
        /// <summary>
        /// Listeners receive null rather than EventArgs.Empty.
        /// </summary>
        private void TriggerPlaybackStopped()
        {
            EventHandler<EventArgs> handler = (EventHandler<EventArgs>)Events[EventOnPlaybackStopped];
            if (handler != null)
                handler(this, null);
        }

        public event EventHandler<EventArgs> OnPlaybackStopped
        {
            add { Events.AddHandler(EventOnPlaybackStopped, value); }
            remove { Events.RemoveHandler(EventOnPlaybackStopped, value); }
        }

        private static readonly object EventOnConnectionError = new object();
        /// <summary>
        /// Raised for network failures during synthesis or audio download, with null args.
        /// </summary>
        private void TriggerConnectionError()
        {
            EventHandler<EventArgs> handler = (EventHandler<EventArgs>)Events[EventOnConnectionError];
            if (handler != null)
                handler(this, null);
        }

        public event EventHandler<EventArgs> OnConnectionError
        {
            add { Events.AddHandler(EventOnConnectionError, value); }
            remove { Events.RemoveHandler(EventOnConnectionError, value); }
        }
        #endregion

    }
}
