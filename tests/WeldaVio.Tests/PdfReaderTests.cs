using System;
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Moq;
using PDFXEdit;
using WeldaVio.PDFReader.Helpers;
using WeldaVio.PDFReader.PDFXC;
using WeldaVio.PDFReader.Reader;
using Xunit;

namespace WeldaVio.Tests
{
    /// <summary>
    /// What the PDF reader's jobs rest on: ligature maps, character positions in the document's
    /// text and iText copies.
    /// </summary>
    public class PdfReaderTests
    {
        [Fact]
        public void LigatureMapSendsBothLettersOfALigatureToOneGlyph()
        {
            Assert.Equal(new[] { 0, 0, 1, 2 }, LigaturesHelper.CreateCharacterMapAdvanced("\uFB01ne", "fine"));
            Assert.Equal(new[] { 0, 1, 2 }, LigaturesHelper.CreateCharacterMapAdvanced("abc", "abc"));

            // A mismatch with fewer than five words left still maps the words after it.
            var map = LigaturesHelper.CreateCharacterMapAdvanced("a XY de", "a bc de");
            Assert.Equal(7, map.Count);
            // "de" at positions 5 and 6 still maps to 5 and 6 after the mismatch.
            Assert.Equal(new[] { 5, 6 }, map.Skip(5));

            // A run of three ligatures is one entry, and the text after it maps past the run.
            Assert.Equal(new[] { 0, 1, 1, 1, 1, 1, 1, 1, 4, 5 }, LigaturesHelper.CreateCharacterMap("o\uFB00\uFB01\uFB02 x", "offfiffl x"));
        }

        /// <summary>A page text over the given lines, as the SDK reports them.</summary>
        private static IPXC_PageText PageText(params string[] lines)
        {
            var text = string.Concat(lines);
            // The SDK's indexed line table is mocked so each line reports where it starts on the
            // page.
            var lineInfo = new Mock<PXV_Indexed<long, PXC_TextLineInfo>>();
            // A running count of page characters, so each line starts where the previous one
            // ended. For example, "Hello wor-" is 10 characters, so "ld offer" starts at 10.
            uint first = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                var info = new PXC_TextLineInfo { nFirstCharIndex = first, nCharsCount = (uint)lines[i].Length };
                // Moq reads i when the setup is made, so each index gets its own line info even
                // though the lambda captures the loop variable.
                lineInfo.Setup(l => l[i]).Returns(info);
                first += (uint)lines[i].Length;
            }
            var pageText = new Mock<IPXC_PageText>();
            pageText.Setup(p => p.LinesCount).Returns((uint)lines.Length);
            pageText.Setup(p => p.LineInfo).Returns(lineInfo.Object);
            // Slices the joined page text, so the start and count are page-wide, not
            // line-relative.
            pageText.Setup(p => p.GetChars(It.IsAny<uint>(), It.IsAny<uint>())).Returns((uint start, uint count) => text.Substring((int)start, (int)count));
            return pageText.Object;
        }

        private static DocumentTextInfo Document()
        {
            // A single options object, so page 1 can answer differently for null options and for
            // these.
            var options = new Mock<IPXC_GetPageTextOptions>().Object;
            var pxc = new Mock<IPXC_Inst>();
            pxc.Setup(p => p.CreateGetPageTextOptions(It.IsAny<uint>())).Returns(options);
            var pxv = new Mock<IPXV_Inst>();
            pxv.Setup(p => p.GetExtension("PXC")).Returns(pxc.Object);

            var page1 = new Mock<IPXC_Page>();
            // The reply without options gives plain letters and feeds Text.
            page1.Setup(p => p.GetText(null, false)).Returns(PageText("Hello wor-", "ld offer"));
            page1.Setup(p => p.GetText(options, false)).Returns(PageText("Hello wor-", "ld o\uFB00er"));
            var page2 = new Mock<IPXC_Page>();
            page2.Setup(p => p.GetText(It.IsAny<IPXC_GetPageTextOptions>(), false)).Returns(PageText("Second page"));
            var pages = new Mock<IPXC_Pages>();
            pages.Setup(p => p.Count).Returns(2u);
            pages.Setup(p => p[0]).Returns(page1.Object);
            pages.Setup(p => p[1]).Returns(page2.Object);
            var document = new Mock<IPXC_Document>();
            document.Setup(d => d.Pages).Returns(pages.Object);
            return new DocumentTextInfo(pxv.Object, document.Object);
        }

        [Fact]
        public void DocumentTextJoinsHyphenatedLinesAndEndsOtherLinesWithANewLine()
        {
            var info = Document();

            // The hyphen at the end of "wor-" is dropped and the next line is joined on. Every
            // other line, including the last line of each page, ends with "\n".
            Assert.Equal("Hello world offer\nSecond page\n", info.Text);
            Assert.Equal("Hello world o\uFB00er\nSecond page\n", info.TextWithLigatures);
        }

        [Fact]
        public void CharIndexAndDocumentPositionRoundTrip()
        {
            var info = Document();

            // "Hello world offer\n": index 12 is the 'o' of "offer", the fourth character of the
            // second line, which starts at page character 10 after the hyphen.
            var position = info.CharIndexToDocumentPosition(12);
            Assert.Equal(0, position.PageIndex);
            Assert.Equal(1, position.LineIndex);
            // The CharIndex is counted from the start of the page: 10 + 3 = 13.
            Assert.Equal(13, position.CharIndex);
            Assert.Equal(12, info.DocumentPositionToCharIndex(0, 1, 13));

            // "Hello world offer\n" is 18 characters, so index 20 is the "c" of "Second", at page
            // character 2.
            position = info.CharIndexToDocumentPosition(20);
            Assert.Equal(1, position.PageIndex);
            Assert.Equal(2, position.CharIndex);
            Assert.Equal(20, info.DocumentPositionToCharIndex(1, 0, 2));

            // The text is 18 + 12 = 30 characters long, so 30 is one past the end.
            Assert.Throws<ArgumentOutOfRangeException>(() => info.CharIndexToDocumentPosition(30));
            Assert.Throws<ArgumentOutOfRangeException>(() => info.CharIndexToDocumentPosition(-1));
            // There are only two pages, so page index 2 is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => info.DocumentPositionToCharIndex(2, 0, 0));
        }

        /// <summary>Writes a PDF of the given pages, encrypted when a password is given.</summary>
        internal static string WritePdf(string name, int pages, string password = null)
        {
            // PdfHelperTests uses this folder too; a file with the same name is overwritten.
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pdf");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            using (var stream = new FileStream(path, FileMode.Create))
            using (var document = new Document())
            {
                var writer = PdfWriter.GetInstance(document, stream);
                if (password != null)
                    writer.SetEncryption(System.Text.Encoding.UTF8.GetBytes(password), System.Text.Encoding.UTF8.GetBytes(password + "-owner"), PdfWriter.AllowPrinting, PdfWriter.STRENGTH128BITS);
                document.Open();
                for (int page = 1; page <= pages; page++)
                {
                    // The document starts on page one, so a new page is opened only before each
                    // later page.
                    if (page > 1)
                        document.NewPage();
                    document.Add(new Paragraph("Page " + page));
                }
                // Closing the document writes the PDF out before the path is returned.
                document.Close();
            }
            return path;
        }

        [Fact]
        public void ReaderOpensAPdfWithItsUserPasswordAndReadsItsText()
        {
            var path = WritePdf("reader.pdf", 2, "secret");

            // As SDKWrapper.CreateDocInfo opens it (which builds PdfDocumentInformation, whose
            // notes are WPF windows that Mono cannot load).
            var authCallback = new AuthCallback();
            var doc = ((IPXC_Inst)SDKWrapper.PxvInst.GetExtension("PXC")).OpenDocumentFromFile(path, authCallback);
            // Opening an encrypted file must make the callback report that a password is needed.
            Assert.True(authCallback.HasPassword);
            Assert.ThrowsAny<Exception>(() => doc.AuthorizeWithPassword("wrong"));
            doc.AuthorizeWithPassword("secret");

            Assert.Equal(2u, doc.Pages.Count);
            var permissions = new Permissions(doc);
            // The file was encrypted with only AllowPrinting, so editing must be refused.
            Assert.True(permissions.Print);
            Assert.False(permissions.EditDocument);
            Assert.Equal("Page 1\nPage 2\n", new DocumentTextInfo(SDKWrapper.PxvInst, doc).TextWithLigatures);
        }

        [Fact]
        public void CopyOfAPdfKeepsItsPages()
        {
            var input = WritePdf("in.pdf", 2);
            var output = Path.Combine(Path.GetDirectoryName(input), "out.pdf");

            Assert.True(iTextHelper.IsOCGValid(input));
            iTextHelper.CopyPdf(input, output);

            var reader = new PdfReader(output);
            Assert.Equal(2, reader.NumberOfPages);
            reader.Close();
        }
    }
}
