// Stand-in for the Ivona speech engine's .NET binding (nivonatts), a native engine that is not
// available here. It synthesizes silence: each word of the text gets a fixed stretch of silent
// samples and a WORD boundary mark, so the code that turns marks into highlighting runs for real.
using System;
using System.Collections.Generic;
using System.Text;

namespace nivonatts
{
    public class NIvonaInstance : IDisposable
    {
        public NIvonaInstance(byte[] certificate)
        {
            if (certificate == null || certificate.Length == 0)
                throw new ArgumentException("No engine certificate");
        }

        public void Dispose()
        {
        }
    }

    public class NIvonaVoice : IDisposable
    {
        private readonly Dictionary<string, int> _intParams = new Dictionary<string, int>();

        public NIvonaVoice(NIvonaInstance instance, string voiceDllFilePath, string voxFilePath)
        {
        }

        public int getSampleRate()
        {
            return 16000;
        }

        public void setIntParam(string name, int value)
        {
            _intParams[name] = value;
        }

        /// <summary>
        /// Samples per word: 0.3 s at the normal duration stretch of 100, shorter as it falls.
        /// </summary>
        internal int SamplesPerWord
        {
            get
            {
                int stretch;
                if (!_intParams.TryGetValue("dur_stretch", out stretch))
                    stretch = 100;
                return getSampleRate() * 3 / 10 * stretch / 100;
            }
        }

        public void Dispose()
        {
        }
    }

    public class NIvonaBoundaryMark
    {
        public enum Type
        {
            WORD,
            SENTENCE
        }

        private readonly Type _type;
        private readonly int _startTextOffset;
        private readonly int _endTextOffset;
        private readonly int _sampleOffset;

        internal NIvonaBoundaryMark(Type type, int startTextOffset, int endTextOffset, int sampleOffset)
        {
            _type = type;
            _startTextOffset = startTextOffset;
            _endTextOffset = endTextOffset;
            _sampleOffset = sampleOffset;
        }

        public Type getType() { return _type; }

        /// <summary>UTF-8 byte offset of the word's first byte.</summary>
        public int getStartTextOffset() { return _startTextOffset; }

        /// <summary>UTF-8 byte offset just past the word.</summary>
        public int getEndTextOffset() { return _endTextOffset; }

        /// <summary>Sample offset within the wave chunk that carries the mark.</summary>
        public int getSampleOffset() { return _sampleOffset; }
    }

    public class NIvonaWave
    {
        private readonly short[] _samples;
        private readonly NIvonaBoundaryMark[] _marks;

        internal NIvonaWave(short[] samples, NIvonaBoundaryMark[] marks)
        {
            _samples = samples;
            _marks = marks;
        }

        public short[] getSamples() { return _samples; }

        public NIvonaBoundaryMark[] getMarks() { return _marks; }
    }

    public class NIvonaStreamer
    {
        private readonly List<int[]> _words = new List<int[]>();
        private readonly int _samplesPerWord;
        private readonly int _totalSamples;
        private int _position;

        public NIvonaStreamer(NIvonaVoice voice, string text, int length)
        {
            _samplesPerWord = voice.SamplesPerWord;
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? "");
            int start = -1;
            for (int i = 0; i <= bytes.Length; i++)
            {
                bool isSpace = i == bytes.Length || bytes[i] == ' ' || bytes[i] == '\t' || bytes[i] == '\r' || bytes[i] == '\n';
                if (!isSpace && start < 0)
                    start = i;
                else if (isSpace && start >= 0)
                {
                    _words.Add(new[] { start, i });
                    start = -1;
                }
            }
            _totalSamples = _words.Count * _samplesPerWord;
        }

        /// <summary>
        /// The next chunk of at most the given number of samples, or null when the text is done.
        /// </summary>
        public NIvonaWave synth(int samples)
        {
            if (_position >= _totalSamples)
                return null;

            int count = Math.Min(samples, _totalSamples - _position);
            var marks = new List<NIvonaBoundaryMark>();
            for (int w = 0; w < _words.Count; w++)
            {
                int wordStart = w * _samplesPerWord;
                if (wordStart >= _position && wordStart < _position + count)
                    marks.Add(new NIvonaBoundaryMark(NIvonaBoundaryMark.Type.WORD, _words[w][0], _words[w][1], wordStart - _position));
            }
            _position += count;
            return new NIvonaWave(new short[count], marks.ToArray());
        }
    }
}
