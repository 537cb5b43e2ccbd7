using System.IO;
using iTextSharp.text.pdf;
using WeldaVio.Helpers;
using Xunit;

namespace WeldaVio.Tests
{
    /// <summary>The OCR window's PDF handling (001's PDFHelper).</summary>
    public class PdfHelperTests
    {
        [Fact]
        public void EncryptedPdfIsProtectedAndOnlyItsPasswordIsCorrect()
        {
            // WritePdf sets the owner password to this one plus "-owner", so only "secret" is the
            // user password.
            var locked = PdfReaderTests.WritePdf("locked.pdf", 1, "secret");

            Assert.True(PDFHelper.IsPasswordProtected(locked));
            Assert.True(PDFHelper.IsPasswordCorrect(locked, "secret"));
            Assert.False(PDFHelper.IsPasswordCorrect(locked, "wrong"));
            Assert.False(PDFHelper.IsPasswordProtected(PdfReaderTests.WritePdf("open.pdf", 1)));
        }

        [Fact]
        public void PagesAreExtractedToOneFileEach()
        {
            var input = PdfReaderTests.WritePdf("three.pdf", 3, "secret");
            var folder = Path.Combine(Path.GetDirectoryName(input), "pages");

            // The OCR window has the user password.
            var files = PDFHelper.ExtractPages(input, "secret", folder);

            Assert.Equal(3, files.Count);
            foreach (var file in files)
            {
                // Each page file is opened without a password, so it must be readable as written.
                var reader = new PdfReader(file);
                Assert.Equal(1, reader.NumberOfPages);
                reader.Close();
            }
        }
    }
}
