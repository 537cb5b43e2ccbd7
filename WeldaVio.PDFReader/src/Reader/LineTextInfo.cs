/*
 * Holds one extracted text line and normalises its ending. A trailing dash-like character is
 * dropped so that a hyphenated word joins the next line; otherwise a newline is appended. GetRect
 * moves the line's bounding box into page coordinates.
 */
using PDFXEdit;
using System;
using System.Linq;

namespace WeldaVio.PDFReader.Reader
{
	internal class LineTextInfo
	{
		#region Fields

		/// <summary>
		/// Hyphen-minus, soft hyphen, Unicode hyphens and dashes, and the minus sign.
		/// </summary>
		private const string DASHES = "-\u00AD‐‑‒–—―−";

		private readonly PXC_TextLineInfo _textLineInfo;

		public readonly int Index;

		public readonly int CharCount;

		public readonly string Text;

		public readonly string TextWithLigatures;

		public readonly bool EndsWithDash;

		#endregion

		#region Constructor

		public LineTextInfo(int index, PXC_TextLineInfo textLineInfo, string text, string textWithLigatures)
		{
			if (index < 0)
			{
				throw new ArgumentOutOfRangeException("Index cannot be less than zero.");
			}

			_textLineInfo = textLineInfo;

			// For empty text, LastOrDefault returns '\0', which is not in DASHES, so empty lines
			// take the newline branch.
			if (DASHES.Contains(text.LastOrDefault()))
			{
				Index = index;
				// CharCount follows the change to Text: a 10-char line ending in "-" gives 9,
				// while an undashed 10-char line gives 11.
				CharCount = (int)textLineInfo.nCharsCount - 1;
				Text = text.Remove(text.Length - 1);
				// The ligature text loses its last character whatever that character is, because
				// the dash test reads only the plain text.
				TextWithLigatures = textWithLigatures.Remove(textWithLigatures.Length - 1);
				EndsWithDash = true;

			}
			else
			{
				Index = index;
				CharCount = (int)textLineInfo.nCharsCount + 1;
				Text = text + "\n";
				TextWithLigatures = textWithLigatures + "\n";
				EndsWithDash = false;
			}
		}

		#endregion

		#region Methods

		public PXC_Rect GetRect()
		{
			// Only the matrix translation (e, f) is added to the box; any scaling or rotation in
			// the matrix is not applied.
			return new PXC_Rect
			{
				left = _textLineInfo.Matrix.e + _textLineInfo.rcBBox.left,
				top = _textLineInfo.Matrix.f + _textLineInfo.rcBBox.top,
				right = _textLineInfo.Matrix.e + _textLineInfo.rcBBox.right,
				bottom = _textLineInfo.Matrix.f + _textLineInfo.rcBBox.bottom,
			};
		}

		#endregion
	}
}
