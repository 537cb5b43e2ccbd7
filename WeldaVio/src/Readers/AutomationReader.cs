/*
 * Reads and edits the text of whichever control has keyboard focus, using the UI Automation
 * TextPattern for reading and caret moves and ValuePattern or simulated keystrokes for writing.
 * Each public member starts by calling GetRange for a fresh range on the focused element's current
 * selection, so nothing is cached between calls and every result reflects the focus at that
 * moment. Caret and selection offsets are counts of characters from the document start, worked out
 * from text lengths in SelectionStart and reused by SetCursorPosition, SelectText, InsertText and
 * ReplaceText. Most failures are caught and turned into null, 0, -1 or no action rather than
 * thrown.
 */
using WeldaVio.GarveTec_API;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Text;
using System.Windows.Forms;
using System.Windows.Threading;

namespace WeldaVio.Readers
{
    /// <summary>
    /// Implements the Reader operations on top of UI Automation patterns of the focused element.
    /// </summary>
    public class AutomationReader : Reader
    {

        /// <summary>
        /// Returns the first range of the focused element's selection, which is a degenerate range
        /// at the caret when nothing is selected. Returns null when there is no focused element, it
        /// has no TextPattern, the selection is empty, or any automation call throws.
        /// </summary>
        private TextPatternRange GetRange()
        {
            try{
                AutomationElement element = AutomationElement.FromHandle(_hWnd);
                element = AutomationElement.FocusedElement;
                if (element == null) return null;
                object pattern;
                if (element.TryGetCurrentPattern(TextPattern.Pattern, out pattern))
                {
                    TextPattern textPattern = (TextPattern)pattern;
                    TextPatternRange[] selection = textPattern.GetSelection();

                    foreach (TextPatternRange range in selection)
                    {
                        return range;
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        public AutomationReader(IntPtr hWnd) : base(hWnd)
        {
            // Sets the inherited flag to true for every instance of this reader.
            _hasCursor = true;
        }

        public override bool HasSelection()
        {
            TextPatternRange range = GetRange();
            if (range == null) return false;

            // True only when the selection range holds at least one character; a bare caret gives
            // empty text and so false.
            return !String.IsNullOrEmpty(range.GetText(-1));
        }


        /// <summary>
        /// Counts the characters between the caret and the nearest separator before it, giving 0
        /// when there is no range or a call throws.
        /// </summary>
        public override int CharactersToWordDelimiter()
        {
            TextPatternRange range = GetRange();
            if (range == null) return 0;

            try
            {
               
                // Moves the start back from the caret one character at a time and looks at the
                // character it takes in, up to 100 characters, so the word search cannot look
                // further than that before the caret.
                int charactersRead = 0;
                string separators = new string(Separators.AllSeparators);
                while (charactersRead < 100)
                {
                    // Stops at the start of the text, where the range cannot move back.
                    if (range.MoveEndpointByUnit(TextPatternRangeEndpoint.Start, TextUnit.Character, -1) == 0)
                        return charactersRead;
                    // After the start moves back, index 0 of the range text is the character just
                    // taken in, because the end stays at the selection end.
                    string text = FixCR(range.GetText(-1));
                    char[] chars = text.ToCharArray();
                    char ch = chars.ElementAt(0);

                    // Stops on a separator.
                    if (Separators.AllSeparatorsEscaped.IndexOfAny(new char[] { ch }) != -1)
                        return charactersRead;

                    charactersRead++;
                }
                return charactersRead;


            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the text from the last sentence separator before the caret up to the caret,
        /// looking at most 100 characters back, and moves the caret to the start of the returned
        /// text.
        /// </summary>
        public override string ReadLastSentence()
        {
            TextPatternRange range = GetRange();
            if (range == null) return null;

            try
            {
                string text = FixCR(range.GetText(-1));
                char[] chars = text.ToCharArray();

                char ch = ' ';
                int lookIndex = 0;
                string separators = new string(Separators.AllSeparators);
                bool lookingForStartFullStop = false;
                bool found = false;



                // Widens the range to cover up to 100 characters before the selection; the range
                // end is not moved.
                range.MoveEndpointByUnit(TextPatternRangeEndpoint.Start, TextUnit.Character, -100);
                text = FixCR(range.GetText(-1));
                chars = text.ToCharArray();


                int decrement = 0;
                // Scans backwards from the caret. A sentence separator only counts once a
                // character that is not in AllSeparatorsEscaped has been passed, so separators
                // right before the caret do not end the search. decrement counts every character
                // looked at, including the one where the scan stops.
                for (int i = chars.Length - 1; i >= 0; i--)
                {
                    decrement++;
                    ch = chars.ElementAt(i);

                    int mismatches = 0;

                    for (int j = 0; j < Separators.SentenceSeparators.Length; j++)
                    {
                        if (ch == Separators.SentenceSeparators.ElementAt(j))
                        {
                            if (lookingForStartFullStop)
                            {
                                found = true;
                                lookIndex = i;
                                break;
                            }
                        }
                    }
                    if (found == true) break;

                    for (int j = 0; j < Separators.AllSeparatorsEscaped.Length; j++)
                    {
                        if (ch != Separators.AllSeparatorsEscaped.ElementAt(j))
                        {
                            mismatches++;
                            if (mismatches == Separators.AllSeparatorsEscaped.Length)
                            {
                                lookingForStartFullStop = true;
                            }
                        }
                    }



                }

                string result = "";


                int boundaryMismatches = 0;
                // lookIndex is still 0 when no sentence separator was found, so the whole scanned
                // text is used. Empty text makes ElementAt throw here, which the catch turns into
                // null.
                ch = chars.ElementAt(lookIndex);

                // The boundary character is kept in the result, and counted once more in
                // decrement, only when it matches none of AllSeparatorsEscaped.
                for (int i = 0; i < Separators.AllSeparatorsEscaped.Length; i++)
                {
                    if (ch != Separators.AllSeparatorsEscaped.ElementAt(i))
                    {
                        boundaryMismatches++;
                        if (boundaryMismatches == Separators.AllSeparatorsEscaped.Length)
                        {
                            result += chars.ElementAt(lookIndex);
                            decrement++;
                        }
                    }
                }



                for (int i = lookIndex + 1; i < chars.Length; i++)
                {
                    result += chars.ElementAt(i);
                }

                // decrement - 1 always equals the result length, so the caret lands where the
                // result begins. For example, with 10 characters and a separator at index 6 that
                // is in AllSeparatorsEscaped, decrement is 4, the result is indexes 7 to 9, and
                // the caret moves back 3.
                SetCursorPosition(GetCursorPosition() - (decrement - 1));

                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override string ReadToCaret()
        {
            TextPatternRange range = GetRange();
            if (range == null) return null;
            
            try
            {
                // Returns up to 100 characters before the selection followed by the selected text
                // itself.
                range.MoveEndpointByUnit(TextPatternRangeEndpoint.Start, TextUnit.Character, -100);
                return FixCR(range.GetText(-1));
            }
            catch (Exception)
            {
            }

            return null;
        }

        public override string ReadFromCaret()
        {
            TextPatternRange range = GetRange();
            if (range == null) return null;

            try
            {
                // Turns a bare caret into the one character at the caret, then stretches the end
                // to the document end, so the result runs from the caret to the end of the text.
                range.ExpandToEnclosingUnit(TextUnit.Character);
                range.MoveEndpointByUnit(TextPatternRangeEndpoint.End, TextUnit.Document, 1);
                return FixCR(range.GetText(-1));
            }
            catch (Exception)
            {
            }

            return null;
        }

        public override string ReadSelection()
        {
            TextPatternRange range = GetRange();
            if (range == null) return null;
            return FixCR(range.GetText(-1));
        }

        public override string ReadAll()
        {
            TextPatternRange range = GetRange();
            if (range == null) return null;
            // Uses the whole document range of the same TextPattern, ignoring the selection.
            return FixCR(range.TextPattern.DocumentRange.GetText(-1));
        }

        public override int GetCursorPosition()
        {
            // The caret is taken as the selection end, so with a selection the position is after
            // the selected text.
            return SelectionEnd;
        }

        public override void SetCursorPosition(int index)
        {
            TextPatternRange range = GetRange();
            if (range == null) return;

            // Collapses both endpoints to the document start, then moves the end before the start
            // so the start never passes the end, leaving an empty range at index that Select turns
            // into the caret.
            range.MoveEndpointByUnit(TextPatternRangeEndpoint.Start, TextUnit.Document, -1);
            range.MoveEndpointByUnit(TextPatternRangeEndpoint.End, TextUnit.Document, -1);
            range.MoveEndpointByUnit(TextPatternRangeEndpoint.End, TextUnit.Character, index);
            range.MoveEndpointByUnit(TextPatternRangeEndpoint.Start, TextUnit.Character, index);
            range.Select();
        }

        public override void SelectText(int startIndex, int length)
        {
            TextPatternRange range = GetRange();
            if (range == null) return;

            // Same collapse as SetCursorPosition; for example startIndex 5 and length 3 selects
            // characters 5, 6 and 7.
            range.MoveEndpointByUnit(TextPatternRangeEndpoint.Start, TextUnit.Document, -1);
            range.MoveEndpointByUnit(TextPatternRangeEndpoint.End, TextUnit.Document, -1);
            range.MoveEndpointByUnit(TextPatternRangeEndpoint.End, TextUnit.Character, startIndex + length);
            range.MoveEndpointByUnit(TextPatternRangeEndpoint.Start, TextUnit.Character, startIndex);
            range.Select();

        }

        public override void ClearSelection(SelectionBoundary selectionBoundary)
        {
            // Collapses the selection onto its start or end offset.
            if (selectionBoundary == SelectionBoundary.Start)
            {
                SetCursorPosition(SelectionStart);
            }
            else
            {
                SetCursorPosition(SelectionEnd);
            }
        }

        public override int SelectionStart
        {
            get
            {
                TextPatternRange range = GetRange();
                if (range == null) return -1;

                try
                {
                    // The offset comes from lengths: the text from the document start to the
                    // selection end, minus the selected text. For "Hello world" with "world"
                    // selected, 11 - 5 gives 6. Raw GetText is used here, but FixCR keeps lengths,
                    // so offsets match the text other methods return.
                    string selectedText = range.GetText(-1);
                    range.MoveEndpointByUnit(TextPatternRangeEndpoint.Start, TextUnit.Document, -1);
                    string textFromDocumentStart = range.GetText(-1);
                    int length = textFromDocumentStart.Length - selectedText.Length;
                    range.MoveEndpointByUnit(TextPatternRangeEndpoint.Start, TextUnit.Character, length); 
                    return length;
                }
                catch (Exception)
                {
                }

                return -1;
            }
        }

        public override int SelectionEnd
        {
            get
            {
                TextPatternRange range = GetRange();
                if (range == null) return -1;

                try
                {
                    // Start offset plus selected length; "world" starting at 6 gives 11.
                    return this.SelectionStart + range.GetText(-1).Length;
                }
                catch (Exception)
                {
                }

                return -1;
            }
        }

        public override void InsertText(int index, string text)
        {           
            try
            {
                // Edits through ValuePattern when the control offers it, where index counts into
                // the control's value; otherwise types at the caret offset.
                AutomationElement element = AutomationElement.FocusedElement;
                object pattern = null;
                if (element.TryGetCurrentPattern(ValuePattern.Pattern, out pattern))
                {
                    // The control's own value is written back, with its line breaks; ReadAll would
                    // give carriage returns as spaces.
                    string whole = ((ValuePattern)pattern).Current.Value;
                    whole = whole.Insert(index, text);
                    ((ValuePattern)pattern).SetValue(whole);
                }
                else
                {
                    SetCursorPosition(index);
                    // SendWait blocks until the keys are processed, so the text is in place when
                    // the method returns.
                    SendKeys.SendWait(SendKeysLiteral(text));
                }
            }
            catch (Exception)
            {
            }
        }

        public override void ReplaceText(int startIndex, int length, string replacement)
        {
            try
            {
                AutomationElement element = AutomationElement.FocusedElement;
                if (element == null) return;
                object pattern = null;
                if (element.TryGetCurrentPattern(ValuePattern.Pattern, out pattern))
                {
                    string whole = ((ValuePattern)pattern).Current.Value;
                    // Remove then Insert at the same index replaces the span; "abcdef" with start
                    // 2, length 2 and "XY" becomes "abXYef".
                    whole = whole.Remove(startIndex, length);
                    whole  = whole.Insert(startIndex, replacement);
                    ((ValuePattern)pattern).SetValue(whole);
                }
                else
                {
                    // Puts the caret after the span, selects length characters back with
                    // Shift+Left, and typing then overwrites that selection; length 3 sends
                    // "+{LEFT 3}" before the text.
                    SetCursorPosition(startIndex + length);
                    SendKeys.SendWait("+{LEFT " + length + "}" + SendKeysLiteral(replacement));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("AutomationReader ReplaceText exception: " + e.Message);
            }
        }

        /// <summary>
        /// Wraps the characters that SendKeys reads as commands in braces, so they are typed as
        /// themselves.
        /// </summary>
        private static string SendKeysLiteral(string text)
        {
            // Each special character becomes its own braced key, so "a+(b)" is sent as
            // "a{+}{(}b{)}".
            return Regex.Replace(text, @"[+^%~(){}\[\]]", "{$0}");
        }

        private string FixCR(string text)
        {
            // Replaces each carriage return with one space rather than deleting it, so text length
            // and character offsets stay unchanged; "\r\n" becomes " \n".
            return text.Replace("\r", " ");
        }

        public override bool TryParse()
        {
            // Adds no behaviour of its own and returns the base class result.
            return base.TryParse();
        }
    }
}
