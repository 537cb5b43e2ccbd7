using System;
using System.IO;
using System.Text;
using WeldaVio.Helpers;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace WeldaVio.PDFReader.Helpers
{
    public class iTextHelper
    {
        /// <summary>
        /// Checks if OCG can be decoded for the given PDF file. Optionally the password is used as well.
        /// This is used to check if a PDF file can be properly opened in itext(sharp).
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <returns>true if the file can be opened properly with itext, false otherwise</returns>
        public static bool IsOCGValid(string filePath)
        {
            return IsOCGValid(filePath, null);
        }

        /// <summary>
        /// Checks if OCG can be decoded for the given PDF file. Optionally the password is used as well.
        /// This is used to check if a PDF file can be properly opened in itext(sharp).
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <param name="password">password to open the file or null if no password is required</param>
        /// <returns>true if the file can be opened properly with itext, false otherwise</returns>
        public static bool IsOCGValid(string filePath, string password)
        {
            try
            {
                // The document is stamped into memory and discarded; only whether reading the
                // optional content properties throws matters.
                using (PdfReader reader = OpenReader(filePath, password))
                {
                    using (MemoryStream memStream = new MemoryStream())
                    {
                        using (PdfStamper stamper = new PdfStamper(reader, memStream))
                        {
                            // Touching the over content and creating a layer makes the stamper
                            // read the optional content groups, which is where a broken file
                            // fails.
                            stamper.GetOverContent(1);
                            new PdfLayer("test", stamper.Writer);
                        }
                    }
                }
            }
            catch (NullReferenceException ex)
            {
                Logger.LogException(ex, ex.Message);
                // Only a null reference raised inside ReadOCProperties means the file is invalid;
                // any other one is rethrown after logging.
                if (ex.StackTrace.Contains("ReadOCProperties("))
                {
                    return false;
                }
                throw;
            }
            return true;
        }

        /// <summary>
        /// Calls "copy" of iTextSharp on the selected PDF file
        /// </summary>
        /// <param name="inputFilePath">Path to the PDF file that will be copied </param>
        /// <param name="outputFilePath">file path where the PDF file will be outputted</param>
        /// <remarks>
        /// The copy operation is needed to strip some features from a PDF, causing exceptions in iTextSharp, but seemingly
        /// some other functionality as well.
        /// </remarks>
        public static void CopyPdf(string inputFilePath, string outputFilePath)
        {
            CopyPdf(inputFilePath, outputFilePath, null);
        }

        /// <summary>
        /// Calls "copy" of iTextSharp on the selected PDF file
        /// </summary>
        /// <param name="inputFilePath">Path to the PDF file that will be copied</param>
        /// <param name="outputFilePath">File path where the PDF file will be outputted</param>
        /// <param name="password">Password to open the file or null if no password is required</param>
        /// <remarks>
        /// The copy operation is needed to strip some features from a PDF, causing exceptions in iTextSharp, but seemingly
        /// some other functionality as well.
        /// </remarks>
        public static void CopyPdf(string inputFilePath, string outputFilePath, string password)
        {
            // The copy is written to a temporary file first, so the output path is only
            // overwritten after the whole copy succeeds and may even equal the input path.
            string tempPath = Path.GetTempFileName();
            try
            {
                using (PdfReader reader = OpenReader(inputFilePath, password))
                {
                    using (FileStream fs = new FileStream(tempPath, FileMode.Create))
                    {
                        using (Document doc = new Document())
                        {
                            using (PdfCopy copy = new PdfCopy(doc, fs))
                            {
                                doc.Open();
                                // iTextSharp page numbers are one based, so pages run from 1 to
                                // NumberOfPages inclusive.
                                for (int idx = 1; idx <= reader.NumberOfPages; ++idx)
                                {
                                    var importedPage = copy.GetImportedPage(reader, idx);

                                    copy.AddPage(importedPage);
                                }

                                // Closing the document before the writer and stream are disposed
                                // finishes the PDF in the temporary file.
                                doc.Close();
                            }
                        }
                    }
                }

                // Overwrites an existing output file.
                File.Copy(tempPath, outputFilePath, true);
            }
            finally
            {
                // A temporary file that cannot be deleted is only logged, so cleanup never hides
                // the outcome of the copy.
                try
                {
                    File.Delete(tempPath);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, ex.Message);
                    //ignore
                }
            }
        }
        /// <summary>
        /// A null password opens the file without one; otherwise the password is passed as UTF-8
        /// bytes.
        /// </summary>
        private static PdfReader OpenReader(string filePath, string password = null)
        {
            if (password == null)
            {
                return new PdfReader(filePath);
            }
            var encodedPassword = Encoding.UTF8.GetBytes(password);

            return new PdfReader(filePath, encodedPassword);
        }
    }
}
