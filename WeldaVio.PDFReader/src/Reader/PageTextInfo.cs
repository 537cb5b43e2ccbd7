/*
 * Represents one page's text as a lazily built list of LineTextInfo, and derives the page text,
 * its length and its line count from that list on first use. The plain text source drives the line
 * count, the line positions and Text. The ligature source supplies the line with the same index,
 * and the plain line text is used instead when reading the ligature line fails.
 * CharIndexToLineIndex walks the lines' CharCount values to find a page-local offset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace WeldaVio.PDFReader.Reader
{
	internal class PageTextInfo
	{
		#region Fields

		public readonly int Index;

		private readonly Lazy<int> _charCount;

		private readonly Lazy<int> _charCountWithLigatures;

		private readonly Lazy<int> _lineCount;

		private readonly Lazy<string> _text;

		private readonly Lazy<string> _textWithLigatures;

		private readonly Lazy<ReadOnlyCollection<LineTextInfo>> _lines;

		#endregion

		#region Properties

		public int CharCount
		{
			get
			{
				return _charCount.Value;
			}
		}

		public int CharCountWithLigatures
		{
			get
			{
				return _charCountWithLigatures.Value;
			}
		}

		public int LineCount
		{
			get
			{
				return _lineCount.Value;
			}
		}

		public string Text
		{
			get
			{
				return _text.Value;
			}
		}

		public string TextWithLigatures
		{
			get
			{
				return _textWithLigatures.Value;
			}
		}

		public ReadOnlyCollection<LineTextInfo> Lines
		{
			get
			{
				return _lines.Value;
			}
		}

		#endregion

		#region Constructors

		public PageTextInfo(int index, Lazy<PDFXEdit.IPXC_PageText> pageText, Lazy<PDFXEdit.IPXC_PageText> pageTextWithLigatures)
		{
			if (index < 0)
			{
				throw new ArgumentOutOfRangeException("Index cannot be less than zero.");
			}

			// This is the length of the joined line texts, so it counts the appended newlines and
			// leaves out the removed dashes; it is not the raw count of characters in the PDF.
			_charCount = new Lazy<int>(() => Text.Length);

			_charCountWithLigatures = new Lazy<int>(() => TextWithLigatures.Length);

			// Reading LineCount forces extraction of the plain page text.
			_lineCount = new Lazy<int>(() => (int)pageText.Value.LinesCount);

			_text = new Lazy<string>(
				() =>
				{
					return String.Join("", Lines.Select(l => l.Text));
				});

			_textWithLigatures = new Lazy<string>(
				() =>
				{
					return String.Join("", Lines.Select(l => l.TextWithLigatures));
				});

			_lines = new Lazy<ReadOnlyCollection<LineTextInfo>>(() =>
			{
				List<LineTextInfo> lines = new List<LineTextInfo>();
				// The plain source's line count is also used to index the ligature source, which
				// relies on both sources listing the lines in the same order.
				for (int i = 0; i < LineCount; i++)
				{
					PDFXEdit.PXC_TextLineInfo lineInfo = pageText.Value.LineInfo[(uint)i];
					string lineString = pageText.Value.GetChars(lineInfo.nFirstCharIndex, lineInfo.nCharsCount);

					// Any exception from the ligature source, including an index past its last
					// line, is logged, and the line is still added.
					try
					{
						PDFXEdit.PXC_TextLineInfo lineInfoWithLigatures = pageTextWithLigatures.Value.LineInfo[(uint)i];
						string lineStringWithLigatures = pageTextWithLigatures.Value.GetChars(lineInfoWithLigatures.nFirstCharIndex, lineInfoWithLigatures.nCharsCount);

						lines.Add(new LineTextInfo(i, lineInfo, lineString, lineStringWithLigatures));
					}
					catch (Exception ex)
					{
						WeldaVio.Helpers.Logger.LogException(ex, ex.Message);
						// The plain text is passed twice, so this line's TextWithLigatures equals
						// its Text.
						lines.Add(new LineTextInfo(i, lineInfo, lineString, lineString));
					}
				}

				return lines.AsReadOnly();
			});

			Index = index;
		}

		#endregion

		#region Methods

		public int CharIndexToLineIndex(int charIndex)
		{
			if (charIndex < 0)
			{
				throw new ArgumentOutOfRangeException("CharIndex cannot be less than zero.");
			}

			int charCountBeforeIndex = 0;
			for (int i = 0; i < LineCount; i++)
			{
				if (charIndex < Lines[i].CharCount + charCountBeforeIndex)
				{
					return i;
				}

				charCountBeforeIndex += Lines[i].CharCount;
			}

			// Reached when the offset is at or past the page's total CharCount.
			throw new ArgumentOutOfRangeException("CharIndex cannot be greater than the page char count.");
		}

		#endregion
	}
}
