/*
 * Tells whether a PDF needs a password, or accepts a given one, by trying to open it with
 * iTextSharp, and splits a PDF into one-page files for OCR. Only a BadPasswordException becomes an
 * answer; any other failure to open reaches the caller.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace WeldaVio.Helpers
{
    /// <summary>Password checks and page splitting of PDF files for OCR.</summary>
    public static class PDFHelper
    {
        public static bool IsPasswordProtected(string filePath)
        {
            try
            {
                // The reader is closed at once, since only whether opening throws matters.
                new PdfReader(filePath).Close();
                return false;
            }
            catch (BadPasswordException)
            {
                return true;
            }
        }

        public static bool IsPasswordCorrect(string filePath, string password)
        {
            try
            {
                // A null password is tried as the empty string.
                new PdfReader(filePath, Encoding.UTF8.GetBytes(password ?? "")).Close();
                return true;
            }
            catch (BadPasswordException)
            {
                return false;
            }
        }

        public static List<string> ExtractPages(string filePath, string outputDirectory)
        {
            return ExtractPages(filePath, null, outputDirectory);
        }

        /// <summary>
        /// Writes each page to its own file in the directory, named after the source with its page
        /// number, and returns the files in page order. A document opened with its user password
        /// is copied too.
        /// </summary>
        public static List<string> ExtractPages(string filePath, string password, string outputDirectory)
        {
            var files = new List<string>();
            Directory.CreateDirectory(outputDirectory);
            // This static switch stays set for every later PdfReader in the process, not just this
            // one.
            PdfReader.AllowOpenWithFullPermissions = true;
            var reader = password == null ? new PdfReader(filePath) : new PdfReader(filePath, Encoding.UTF8.GetBytes(password));
            try
            {
                for (int page = 1; page <= reader.NumberOfPages; page++)
                {
                    // For example, report.pdf with three pages gives report_1.pdf, report_2.pdf
                    // and report_3.pdf in the directory, and existing files with those names are
                    // overwritten.
                    string file = Path.Combine(outputDirectory, Path.GetFileNameWithoutExtension(filePath) + "_" + page + ".pdf");
                    using (var stream = new FileStream(file, FileMode.Create))
                    {
                        // Each output document takes its page's rotated size, so a landscape page
                        // keeps its orientation.
                        var document = new Document(reader.GetPageSizeWithRotation(page));
                        var copy = new PdfCopy(document, stream);
                        document.Open();
                        copy.AddPage(copy.GetImportedPage(reader, page));
                        document.Close();
                    }
                    files.Add(file);
                }
            }
            finally
            {
                // The reader is closed even when a page fails. Files already written then stay on
                // disk, and no list is returned.
                reader.Close();
            }
            return files;
        }
    }
}
