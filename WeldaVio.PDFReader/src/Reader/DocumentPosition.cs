/*
 * Represents an immutable location in a PDF document as a page, line and character index. The
 * constructor throws ArgumentOutOfRangeException for any negative index, so every instance holds
 * three non-negative values.
 */
using PDFXEdit;
using System;

namespace WeldaVio.PDFReader.Reader
{
	internal class DocumentPosition
	{
		#region Fields

		public readonly int PageIndex;
		public readonly int LineIndex;
		public readonly int CharIndex;

		#endregion

		#region Constructors

		public DocumentPosition(int pageIndex, int lineIndex, int charIndex)
		{
			if (pageIndex < 0)
			{
				throw new ArgumentOutOfRangeException("PageIndex cannot be less than zero.");
			}

			if (lineIndex < 0)
			{
				throw new ArgumentOutOfRangeException("LineIndex cannot be less than zero.");
			}

			if (charIndex < 0)
			{
				throw new ArgumentOutOfRangeException("CharIndex cannot be less than zero.");
			}

			PageIndex = pageIndex;
			LineIndex = lineIndex;
			CharIndex = charIndex;
		}

		#endregion
	}
}
