/*
 * Builds a per-page text model of an open PDF document and converts between a flat character
 * offset in the joined document text and a page/line/char position. Text extraction is deferred:
 * each page gets two lazy text sources, a plain one and one read with custom text options, which
 * the code treats as the ligature variant. Text and TextWithLigatures are built only when first
 * read, by joining the page texts. The conversions walk Pages in order and add up each page's
 * CharCount, and ScrollIntoView asks the active pages view to bring a line's rectangle into view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace WeldaVio.PDFReader.Reader
{
	/// <summary>
	/// Represents information about the text of a PDF document, including pages, char indexes, etc.
	/// </summary>
	internal class DocumentTextInfo
	{
		#region Fields

		private readonly PDFXEdit.IPXV_Inst _pxvInst;

		private readonly PDFXEdit.IPXC_Document _document;

		public readonly ReadOnlyCollection<PageTextInfo> Pages;

		private Lazy<string> _text;

		private Lazy<string> _textWithLigatures;

		#endregion

		#region Properties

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

		#endregion

		#region Constructor

		public DocumentTextInfo(PDFXEdit.IPXV_Inst pxvInst, PDFXEdit.IPXC_Document document)
		{
			_pxvInst = pxvInst;
			_document = document;

			List<PageTextInfo> pages = new List<PageTextInfo>();
			for (uint i = 0; i < document.Pages.Count; i++)
			{
				PDFXEdit.IPXC_Page page = document.Pages[i];

				// The lambda captures page, which is declared inside the loop, so each closure
				// keeps its own page rather than the last one.
				Lazy<PDFXEdit.IPXC_PageText> pageText = new Lazy<PDFXEdit.IPXC_PageText>(
					() =>
					{
						return page.GetText(null, false);
					});

				Lazy<PDFXEdit.IPXC_PageText> pageTextWithLigatures = new Lazy<PDFXEdit.IPXC_PageText>(
					() =>
					{
						// The options object comes from the "PXC" extension of the viewer
						// instance, and its numeric arguments are passed to GetText unchanged.
						PDFXEdit.IPXC_GetPageTextOptions options = ((PDFXEdit.IPXC_Inst)pxvInst.GetExtension("PXC")).
							CreateGetPageTextOptions(2);
						options.Flags = 2;

						return page.GetText(options, false);
					});

				pages.Add(new PageTextInfo((int)i, pageText, pageTextWithLigatures));
			}

			Pages = pages.AsReadOnly();

			_text = new Lazy<string>(
				() =>
				{
					// The page texts are joined with no separator; each page's text already ends
					// with its last line's newline, unless that line ended in a dash.
					return String.Join("", Pages.Select(p => p.Text));
				});

			_textWithLigatures = new Lazy<string>(
				() =>
				{
					return String.Join("", Pages.Select(p => p.TextWithLigatures));
				});
		}

		#endregion

		#region Methods

		public DocumentPosition CharIndexToDocumentPosition(int charIndex)
		{
			if (charIndex < 0)
			{
				throw new ArgumentOutOfRangeException("CharIndex cannot be less than zero.");
			}

			int charCountBeforeIndex = 0;
			for (int i = 0; i < Pages.Count; i++)
			{
				// Example: with page CharCounts 100 and 50, an offset of 120 fails on page 0 (120
				// < 100 is false), then matches page 1 (120 < 150), leaving a page-local offset of
				// 20.
				if (charIndex < Pages[i].CharCount + charCountBeforeIndex)
				{
					int lineIndex = Pages[i].CharIndexToLineIndex(charIndex - charCountBeforeIndex);
					// Adds +1 for each earlier line on the page that ends without a dash and -1
					// for each one that does; for example, three earlier lines with one dash-ended
					// line give 1 + 1 - 1 = 1.
					int hyphensBeforePage = Pages[i].Lines.Where(l => l.Index < lineIndex).Sum(l => l.EndsWithDash ? -1 : 1);
					return new DocumentPosition(i, lineIndex, charIndex - charCountBeforeIndex - hyphensBeforePage);
				}

				charCountBeforeIndex += Pages[i].CharCount;
			}

			// Reached when the offset is at or past the sum of all page CharCounts, and also when
			// the document has no pages.
			throw new ArgumentOutOfRangeException("CharIndex cannot be greater than total char count of document.");
		}

		/// <summary>
		/// Works the reverse way: it adds the CharCounts of the pages before pageIndex, plus the
		/// same per-line sum used by CharIndexToDocumentPosition, to the given char index.
		/// </summary>
		public int DocumentPositionToCharIndex(int pageIndex, int lineIndex, int charIndex)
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

			int charCountBeforePage = 0;
			foreach (PageTextInfo page in Pages)
			{
				// page.Index equals the page's position in Pages because the constructor builds
				// each page with its loop counter, so Pages[pageIndex] below is the same page.
				if (pageIndex == page.Index)
				{
					int hyphensBeforeLine = Pages[pageIndex].Lines.Where(l => l.Index < lineIndex).Sum(l => l.EndsWithDash ? -1 : 1);
					return charIndex + charCountBeforePage + hyphensBeforeLine;
				}
				else
				{
					charCountBeforePage += page.CharCount;
				}
			}

			// Reached when pageIndex is past the last page.
			throw new ArgumentOutOfRangeException("DocumentPosition cannot be outside the document.");
		}

		public void ScrollIntoView(DocumentPosition documentPosition)
		{
			// The indexes are used directly, so a page or line index outside the collections
			// throws from the ReadOnlyCollection indexer.
			PDFXEdit.PXC_Rect rect = Pages[documentPosition.PageIndex].Lines[documentPosition.LineIndex].GetRect();
			_pxvInst.ActivePagesView.Layout.EnsureVisible((uint)documentPosition.PageIndex, ref rect, false);
		}

		#endregion
	}
}
