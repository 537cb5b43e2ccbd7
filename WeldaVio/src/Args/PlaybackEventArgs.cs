/*
 * Carries a list of TTSMark values and a text string as event data. The list is kept as passed,
 * not copied, so later changes by the caller show through Marks.
 */
using WeldaVio.TTS;
using System;
using System.Collections.Generic;

namespace WeldaVio.Args
{
    public class PlaybackEventArgs : EventArgs
    {
        private readonly List<TTSMark> _marks;
        private readonly string _text;

        public List<TTSMark> Marks
        {
            get { return _marks; }
        }

        public string Text
        {
            get { return _text; }
        }

        public PlaybackEventArgs(List<TTSMark> marks, string text)
        {
            _marks = marks;
            _text = text;
        }
    }
}
