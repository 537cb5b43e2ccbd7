/*
 * Turns text into speech and plays it in one of three ways: as a whole string, as single letters
 * from MP3 files embedded in the assembly, or sentence by sentence from a Reader while
 * highlighting the spoken words. Synthesize picks an offline engine shared by all players when the
 * voice is installed locally, otherwise the online service, and CreatePlayer wraps the result in
 * an AudioPlayer. Each Read method raises PlaybackLoading first and PlaybackStopped last, with
 * State following. It also publishes the active player in AudioPlayer, so Stop can halt it while a
 * Read method runs. IsCancelled is reset at each loading or start and is checked between the slow
 * steps.
 */
using WeldaVio.GarveTec_API;
using WeldaVio.NLP;
using WeldaVio.Readers;
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using WeldaVio.OfflineContent;
using Sentence = WeldaVio.NLP.Sentence;

namespace WeldaVio.TTS
{
	public class TTSPlayer
	{
        private WeldaVioService _weldaVioService;
        /// <summary>
        /// One offline engine instance serves every TTSPlayer and is created once by the static
        /// constructor; Stop cancels synthesis on this shared instance.
        /// </summary>
        private static IvonaApi _ivonaApi;
        public readonly string Voice;
        public readonly int ProsodyRate;
        public AudioPlayer AudioPlayer { get; private set; }
        /// <summary>
        /// Set by Stop, copied from the player when it stops, and cleared by OnPlaybackLoading and
        /// OnPlaybackStarted; the Read methods check it after each step that can take long.
        /// </summary>
        public bool IsCancelled { get; private set; }
        public bool HasException { get; private set; }
        public Exception Exception { get; private set; }

        static TTSPlayer()
        {
            _ivonaApi = new IvonaApi();
        }

        public PlaybackState State { get; private set; } = PlaybackState.Stopped;

        /// <summary>
        /// Handlers are stored in an EventHandlerList under the three key objects below; the keys
        /// are instance fields, so the handlers of one player never mix with another's.
        /// </summary>
        private EventHandlerList Events = new EventHandlerList();
        private readonly object EventPlaybackLoading = new object();
        private readonly object EventPlaybackStarted = new object();
        private readonly object EventPlaybackStopped = new object();

        public event EventHandler<EventArgs> PlaybackLoading
        {
            add { Events.AddHandler(EventPlaybackLoading, value); }
            remove { Events.RemoveHandler(EventPlaybackLoading, value); }
        }

        public event EventHandler<EventArgs> PlaybackStarted
        {
            add { Events.AddHandler(EventPlaybackStarted, value); }
            remove { Events.RemoveHandler(EventPlaybackStarted, value); }
        }

        public event EventHandler<EventArgs> PlaybackStopped
        {
            add { Events.AddHandler(EventPlaybackStopped, value); }
            remove { Events.RemoveHandler(EventPlaybackStopped, value); }
        }

        public TTSPlayer(WeldaVioService weldaVioService, string voice, int prosodyRate)
        {
            _weldaVioService = weldaVioService;
            Voice = voice;
            ProsodyRate = prosodyRate;
        }

        /// <summary>
        /// Chooses the player from the result's runtime type: a stream result plays with its codec,
        /// a URI result plays from the URI, and any other subtype throws ArgumentException. Either
        /// way the player reports its cancel flag back through AudioPlayer_PlaybackStopped.
        /// </summary>
        private AudioPlayer CreatePlayer(TTSResult ttsResult)
        {
            AudioPlayer audioPlayer = null;
            if (ttsResult is StreamTTSResult streamTTSResult)
            {
                audioPlayer = new AudioPlayer(streamTTSResult.Stream, streamTTSResult.SoundCodec);
            }
            else if (ttsResult is UriTTSResult uriTTSResult)
            {
                audioPlayer = new AudioPlayer(uriTTSResult.Uri);
            }
            else
            {
                throw new ArgumentException("Unsupported type of " + typeof(TTSResult).ToString());
            }
            audioPlayer.PlaybackStopped += AudioPlayer_PlaybackStopped;
            return audioPlayer;
        }

        /// <summary>
        /// Builds a player for a stream that is already loaded, with the same stop handler as the
        /// other overload.
        /// </summary>
        private AudioPlayer CreatePlayer(Stream stream, Codec streamCodec)
        {
            AudioPlayer audioPlayer = new AudioPlayer(stream, streamCodec);
            audioPlayer.PlaybackStopped += AudioPlayer_PlaybackStopped;
            return audioPlayer;
        }

        /// <summary>
        /// Takes over the stopped player's own cancel flag, which ReadSentences checks before
        /// starting the next sentence.
        /// </summary>
        private void AudioPlayer_PlaybackStopped(object sender, EventArgs e)
        {
            IsCancelled = ((AudioPlayer)sender).IsCancelled;
        }

        /// <summary>
        /// Trims trailing whitespace and appends a comma, so "Hi there  " is synthesized as "Hi
        /// there,". Only the end of the text changes, so the text indices in the returned marks
        /// still match the sentence as parsed.
        /// </summary>
        public TTSResult Synthesize(string text)
        {
            text = text.TrimEnd() + ",";

            TTSResult ttsResult;
            // Offline voices are synthesized by the local engine from the DLL under
            // VoicesFolder/<voice>/x86-win and the VOX file under VoicesFolder/<voice>; every
            // other voice goes to the online API.
            if (WeldaVioService.OfflineContentManager.OfflineVoices.Contains(Voice))
            {
                var voiceDllPath = Path.Combine(WeldaVioService.OfflineContentManager.VoicesFolder, Voice, "x86-win", OfflineContentHelper.GetVoiceDllFilename(Voice));
                var voiceVoxPath = Path.Combine(WeldaVioService.OfflineContentManager.VoicesFolder, Voice, OfflineContentHelper.GetVoiceVoxFilename(Voice));
                ttsResult = _ivonaApi.Synthesize(Voice, voiceDllPath, voiceVoxPath, text, ProsodyRate);
            }
            else
            {
                ttsResult = _weldaVioService.ApiRequests.Synthesize(Voice, text, ProsodyRate, true);
            }
            return ttsResult;
        }

        /// <summary>
        /// Meant to be called while a Read method runs: it flags cancellation, cancels any offline
        /// synthesis in progress and stops the current player if one is published; the Read method
        /// then ends at its next IsCancelled check.
        /// </summary>
        public void Stop()
		{
			IsCancelled = true;
            _ivonaApi.CancelSynthesis();

            AudioPlayer?.Stop();
        }

        /// <summary>
        /// Plays one letter sound from the embedded resources. The finally block clears AudioPlayer
        /// and raises PlaybackStopped even when the resource is missing and GetLetterMp3 throws.
        /// </summary>
        public void ReadLetter(string voice, string letter, ReadLetterType readLetterType)
        {
            OnPlaybackLoading();
            try
            {
                // Both the stream and the player are disposed once Play returns, before the
                // finally block runs.
                using (MemoryStream mp3Stream = GetLetterMp3(voice, letter, readLetterType))
                using (this.AudioPlayer = CreatePlayer(mp3Stream, Codec.MP3))
                {
                    OnPlaybackStarted();
                    AudioPlayer.Play();
                }
            }
            finally
            {
                this.AudioPlayer = null;
                OnPlaybackStopped();
            }
        }

        /// <summary>
        /// Loads the whole resource into a new MemoryStream positioned at zero, so the resource
        /// stream can be closed here while the caller owns the copy. A missing resource throws
        /// MissingLetterSoundFileException.
        /// </summary>
        private MemoryStream GetLetterMp3(string voice, string letter, ReadLetterType readLetterType)
        {
            var assembly = typeof(TTSPlayer).Assembly;
            // The name is built from the voice, the lowercased type and the lowercased letter.
            // Voice "en_gb_amy" with letter "B" gives
            // "WeldaVio.Resources.Sound_files.en_gb_amy.<type>_b.mp3". Resource names are
            // case-sensitive.
            using (Stream mp3Stream = assembly.GetManifestResourceStream($"WeldaVio.Resources.Sound_files.{voice}.{readLetterType.ToString().ToLower()}_{letter.ToLower()}.mp3"))
            {
                if (mp3Stream == null)
                {
                    throw new MissingLetterSoundFileException();
                }
                return new MemoryStream(ReadStream(mp3Stream));
            }
        }

        /// <summary>
        /// Copies the input to its end in 16 KB chunks, stopping when Read returns 0; a 40 KB input
        /// can take reads of 16, 16 and 8 KB, then one returning 0.
        /// </summary>
        byte[] ReadStream(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Speaks the text as one piece without highlighting. A cancel seen after synthesis or
        /// after creating the player returns early, and the finally block still clears AudioPlayer
        /// and raises PlaybackStopped, so every PlaybackLoading raised here is matched by a
        /// PlaybackStopped.
        /// </summary>
        public void ReadText(string text)
        {
            OnPlaybackLoading();
            try
            {
                using (TTSResult ttsResult = Synthesize(text))
                {
                    if (IsCancelled)
                    {
                        return;
                    }

                    // Published before the cancel check, so a Stop arriving from here on reaches
                    // the player.
                    using (this.AudioPlayer = CreatePlayer(ttsResult))
                    {
                        if (IsCancelled)
                        {
                            return;
                        }

                        OnPlaybackStarted();
                        AudioPlayer.Play();
                    }
                }
            }
            finally
            {
                this.AudioPlayer = null;
                OnPlaybackStopped();
            }
        }

        /// <summary>
        /// Picks what to read: the selection if there is one, else the text around the caret from
        /// ReadFromWordDelimiter, else only the last sentence of the whole text. Text with no word
        /// character or dash, matched by [\w\p{Pd}], is not read, and such early returns still
        /// raise PlaybackStopped.
        /// </summary>
        public void ReadWithReader(Reader reader, bool onlyFirstSentence)
        {
            OnPlaybackLoading();
            try
            {
                // Read once up front; ReadSentences highlights only when this is true.
                bool canSelect = reader.CanSelect;

                bool hasSelection = reader.HasSelection();

                ICollection<Sentence> sentences = null;
                int highlightOffset = 0;

                if (hasSelection)
                {
                    var selectedText = reader.ReadSelection();
                    if (selectedText == null || !Regex.Match(selectedText, @"[\w\p{Pd}]").Success)
                    {
                        return;
                    }
                    sentences = ParseSentences(selectedText);
                    // Sentence offsets are relative to the selected text, so the selection start
                    // shifts them to document positions.
                    highlightOffset = reader.SelectionStart;
                }
                else
                {
                    var result = reader.ReadFromWordDelimiter();
                    if (result == null || result.Text == null)
                    {
                        return;
                    }

                    if (Regex.Match(result.Text, @"[\w\p{Pd}]").Success)
                    {
                        sentences = ParseSentences(result.Text);
                        // Turns the caret index inside result.Text into the start of that text in
                        // the document: cursor at 120 with CaretIndex 5 gives 115.
                        highlightOffset = reader.GetCursorPosition() - result.CaretIndex;
                    }
                    else
                    {
                        // When the text at the caret has no readable character, the whole text is
                        // parsed and only its last sentence is read; its offset is already
                        // relative to the whole text, so the shift is 0.
                        var text = reader.ReadAll();
                        if (text == null)
                        {
                            return;
                        }

                        sentences = ParseSentences(text);
                        // An empty parse, or a last sentence without a word character or dash,
                        // ends the call.
                        if (sentences.Count == 0 || !Regex.Match(sentences.Last().Text, @"[\w\p{Pd}]").Success)
                        {
                            return;
                        }

                        sentences = new List<Sentence>(new[] { sentences.Last() });
                        highlightOffset = 0;
                    }
                }

                // Applies after every branch, including the single last sentence.
                if (onlyFirstSentence)
                {
                    sentences = sentences.Take(1).ToList();
                }

                ReadSentences(reader, sentences, canSelect, highlightOffset);
            }
            finally
            {
                // ReadSentences raises PlaybackLoading again for each sentence, so listeners get
                // one Loading here plus one per sentence, but PlaybackStopped only once, here.
                OnPlaybackStopped();
            }
        }

        /// <summary>
        /// Voice "ar_ali" goes through ParseNonIsoText and every other voice through ParseText;
        /// both results are returned as a new list.
        /// </summary>
        private List<Sentence> ParseSentences(string text)
        {
            if (Voice == "ar_ali")
            {
                return _weldaVioService.NlpManager.ParseNonIsoText(text).Sentences.ToList();
            }

            return _weldaVioService.NlpManager.ParseText(text).Sentences.ToList();
        }

        /// <summary>
        /// Reads the sentences in order, each with its own synthesis and player. Cancel is checked
        /// before each sentence and after each slow step; returning from inside the using blocks
        /// still disposes the synthesis and player and clears AudioPlayer.
        /// </summary>
        private void ReadSentences(Reader reader, ICollection<Sentence> sentences, bool canSelect, int highlightOffset)
        {
            foreach (var sentence in sentences)
            {
                if (IsCancelled)
                {
                    return;
                }

                OnPlaybackLoading();
                try
                {
                    using (TTSResult synthesis = Synthesize(sentence.Text))
                    {
                        if (IsCancelled)
                        {
                            return;
                        }

                        using (this.AudioPlayer = CreatePlayer(synthesis))
                        {
                            if (IsCancelled)
                            {
                                return;
                            }

                            // Both handlers are attached whether highlighting is on or not, so
                            // PlaybackStarted is raised in both branches, on whatever thread the
                            // player raises its own event; the signal only matters for the wait
                            // below.
                            var autoResetEvent = new AutoResetEvent(false);
                            this.AudioPlayer.PlaybackStarted += (sender, e) => {
                                try
                                {
                                    OnPlaybackStarted();
                                }
                                finally
                                {
                                    autoResetEvent.Set();
                                }
                            };
                            this.AudioPlayer.PlaybackStopped += (sender, e) => {
                                autoResetEvent.Set();
                            };
                            // Play runs on a worker task so this thread can start highlighting
                            // once playback has begun or already stopped.
                            if (canSelect)
                            {
                                var playTask = Task.Factory.StartNew(AudioPlayer.Play);
                                // A Play that fails before raising either event ends its task,
                                // which releases the wait too; its error is thrown here.
                                WaitHandle.WaitAny(new[] { autoResetEvent, ((IAsyncResult)playTask).AsyncWaitHandle });
                                // GetResult rethrows the task's original exception rather than an
                                // AggregateException.
                                if (playTask.IsFaulted)
                                    playTask.GetAwaiter().GetResult();
                                // Highlight polls the player until it leaves the Playing state, so
                                // this thread stays here for the whole sentence.
                                Highlight(reader, AudioPlayer, synthesis, sentence, highlightOffset);
                            }
                            else
                            {
                                // Without selection support the sentence plays on this thread with
                                // no highlighting.
                                AudioPlayer.Play();
                            }
                        }
                    }
                }
                finally
                {
                    // Cleared so that a Stop after this sentence does not reach a disposed player.
                    AudioPlayer = null;
                }
            }
        }

        /// <summary>
        /// Polls the player about every 50 ms and selects each word mark once its audio time has
        /// been reached. Marks are taken in list order and the scan stops at the first mark still
        /// ahead, so they must be sorted by AudioTime. When several marks fall due in one pass,
        /// each is selected in turn and the last one stays visible.
        /// </summary>
        private void Highlight(Reader reader, AudioPlayer audioPlayer, TTSResult synthesis, Sentence sentence, int highlightOffset)
        {
            var marks = new List<TTSMark>(synthesis.Marks);

            while (audioPlayer.State == PlaybackState.Playing)
            {
                var startHighlight = DateTime.Now;

                var processedMarks = new List<TTSMark>();
                foreach (var mark in marks)
                {
                    if (audioPlayer.CurrentTime < mark.AudioTime)
                    {
                        break;
                    }
                    // Document position is the reading offset plus the sentence offset plus the
                    // mark index: offset 100, sentence offset 20 and TextIndex 4 with length 5
                    // select characters 124 to 128.
                    reader.SelectText(highlightOffset + sentence.Offset + mark.TextIndex, mark.TextLength);
                    processedMarks.Add(mark);
                }

                // Removal waits until after the scan because the list cannot change while foreach
                // enumerates it.
                foreach (var mark in processedMarks)
                {
                    marks.Remove(mark);
                }

                //make update every 50 ms
                var milliseconds = 50;
                // Sleeps only the rest of the period: a pass that took 12 ms sleeps 38 ms, and one
                // that took 50 ms or more does not sleep.
                var elapsedTime = (int)(DateTime.Now - startHighlight).TotalMilliseconds;
                if (milliseconds - elapsedTime > 0)
                {
                    Thread.Sleep(milliseconds - elapsedTime);
                }
            }

            // A cancelled sentence clears the selection with SelectionBoundary.Start. Otherwise a
            // reader with a caret gets it just past the sentence (100 + 20 + a 30-character
            // sentence gives 150), and one without clears with SelectionBoundary.End.
            if (audioPlayer.IsCancelled)
            {
                reader.ClearSelection(SelectionBoundary.Start);
            }
            else if (reader.HasCursor)
            {
                reader.SetCursorPosition(highlightOffset + sentence.Offset + sentence.Text.Length);
            }
            else
            {
                reader.ClearSelection(SelectionBoundary.End);
            }
        }

        /// <summary>
        /// Resets the cancel and error flags for a new attempt, then sets State and raises the
        /// event with null event args, so handlers must not rely on a non-null EventArgs.
        /// </summary>
        private void OnPlaybackLoading()
        {
            IsCancelled = false;
            HasException = false;
            Exception = null;

            State = PlaybackState.Loading;

            (Events[EventPlaybackLoading] as EventHandler<EventArgs>)?.Invoke(this, null);
        }

        /// <summary>
        /// Same reset as OnPlaybackLoading, then State becomes Playing; the event is also raised
        /// with null event args.
        /// </summary>
        private void OnPlaybackStarted()
        {
            IsCancelled = false;
            HasException = false;
            Exception = null;

            State = PlaybackState.Playing;

            (Events[EventPlaybackStarted] as EventHandler<EventArgs>)?.Invoke(this, null);
        }

        /// <summary>
        /// Leaves IsCancelled as it is, so listeners can still read after the event whether
        /// playback was cancelled.
        /// </summary>
        private void OnPlaybackStopped()
        {
            State = PlaybackState.Stopped;

            (Events[EventPlaybackStopped] as EventHandler<EventArgs>)?.Invoke(this, null);
        }       
    }
}
