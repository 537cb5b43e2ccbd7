// Stand-in for the WeldaVio web service: speech, OCR, offline content and the pages it links
// to. Speech is silent MP3 with one mark per word of the text; OCR jobs move through their
// states and hand back a PDF, a .docx or text (recognition itself is not rebuilt);
// offline-content downloads are zips built from small files under the names the program looks
// for (their content is no dictionary or voice), with their size on HEAD and ranges honoured on GET.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Ionic.Zip;
using Newtonsoft.Json.Linq;
using WeldaVio.OfflineContent;

namespace WeldaVio.Stubs.Server
{
    public partial class StubServer
    {
        /// <summary>The longest text synthesized in one request.</summary>
        public const int MaxSpeechLength = 1000;

        /// <summary>The secret that signs offline-content download links.</summary>
        public string DownloadSecret { get; set; } = "YOUR_DOWNLOAD_SECRET";

        private readonly Dictionary<string, byte[]> _audio = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, OcrJob> _ocrJobs = new Dictionary<string, OcrJob>();

        private class OcrJob
        {
            public Account Account;
            public byte[] Result;
            public string ContentType;
            public int Step;
            public bool Cancelled;
        }

        private static readonly string[] OcrStates = { "QUEUED", "STARTED", "OCR_50", "DONE" };

        private JObject Speech(Call call)
        {
            var p = call.Parameters;
            string text = (string)p["text"] ?? "";
            if (string.IsNullOrEmpty((string)p["voice"]))
                return Error("TTS_VOICE_INVALID");
            if (text.Length > MaxSpeechLength)
                return Error("TTS_TEXT_LENGTH_EXCEEDED");

            // A word lasts 0.3 s at rate 100 and shorter as the rate rises.
            int rate = (int?)p["prosodyRate"] ?? 100;
            float wordSeconds = 0.3f * 100 / Math.Max(rate, 1);
            var marks = new JArray();
            var matches = Regex.Matches(text, @"\w+(?:['’-]\w+)*");
            for (int i = 0; i < matches.Count; i++)
                marks.Add(new JObject { { "textIndex", matches[i].Index }, { "textLength", matches[i].Length }, { "audioTime", i * wordSeconds }, { "audioDuration", wordSeconds } });

            string id = Guid.NewGuid().ToString("N");
            _audio[id] = SilentMp3(matches.Count * wordSeconds);
            var data = new JObject { { "url", call.BaseUrl + "/tts/audio/" + id + ".mp3" } };
            if ((string)p["marks"] == "1")
                data["marks"] = marks;
            return Success(data);
        }

        /// <summary>
        /// MPEG-1 layer III frames at 128 kbit/s and 44.1 kHz whose content is all zero, which
        /// decodes as silence; each frame holds 1152 samples.
        /// </summary>
        public static byte[] SilentMp3(double seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds * 44100 / 1152));
            var frame = new byte[417];
            frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90; frame[3] = 0x64;
            var mp3 = new byte[frames * frame.Length];
            for (int i = 0; i < frames; i++)
                Buffer.BlockCopy(frame, 0, mp3, i * frame.Length, frame.Length);
            return mp3;
        }

        private JObject Ocr(Call call)
        {
            var p = call.Parameters;
            OcrJob job;
            switch (call.Action)
            {
                case "getOcrRequests":
                    return Success(new JObject { { "used", call.Account.OcrUsed }, { "total", call.Account.OcrTotal } });
                case "ocrFile":
                case "ocrPdf":
                    if (call.File == null)
                        return Error("OCR_FILE_NOT_SET");
                    bool isPdf = Starts(call.File, Encoding.ASCII.GetBytes("%PDF-"));
                    if (call.Action == "ocrPdf" ? !isPdf : !isPdf && !ImageStarts.Any(start => Starts(call.File, start)))
                        return Error("OCR_FILE_TYPE_INVALID");
                    if (call.Account.OcrUsed >= call.Account.OcrTotal)
                        return Error("OCR_NO_REQUESTS_LEFT");
                    call.Account.OcrUsed++;

                    string id = Guid.NewGuid().ToString("N");
                    string format = call.Action == "ocrPdf" ? "pdf" : (string)p["exportFormat"];
                    string recognized = "Recognized text of " + call.FileName;
                    job = new OcrJob { Account = call.Account, Step = call.Action == "ocrFile" ? OcrStates.Length - 1 : 0 };
                    if (call.Action == "ocrPdf")
                    {
                        job.Result = call.File;
                        job.ContentType = "application/pdf";
                    }
                    else if (format == "pdf")
                    {
                        job.Result = Pdf(recognized);
                        job.ContentType = "application/pdf";
                    }
                    else if (format == "word")
                    {
                        job.Result = Docx(recognized);
                        job.ContentType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                    }
                    else
                    {
                        job.Result = Encoding.UTF8.GetBytes(recognized);
                        job.ContentType = "text/plain";
                    }
                    _ocrJobs[id] = job;
                    return Success(id);
                case "getOcrPdfStatus":
                    if (!TryGetJob(call, out job))
                        return Error("OCR_FILE_ID_INVALID");
                    if (job.Cancelled)
                        return Success("ABORTED");
                    string state = OcrStates[job.Step];
                    job.Step = Math.Min(job.Step + 1, OcrStates.Length - 1);
                    return Success(state);
                case "cancelOcrPdf":
                    if (!TryGetJob(call, out job))
                        return Error("OCR_FILE_ID_INVALID");
                    job.Cancelled = true;
                    return Success(true);
                case "getFile":
                case "getOcrPdf":
                    if (!TryGetJob(call, out job) || OcrStates[job.Step] != "DONE" || job.Cancelled)
                        return Error("OCR_FILE_ID_INVALID");
                    call.ResponseFile = job.Result;
                    call.ResponseType = job.ContentType;
                    return null;
                case "removeFile":
                case "removeOcrPdf":
                    if (!TryGetJob(call, out job))
                        return Error("OCR_FILE_ID_INVALID");
                    _ocrJobs.Remove((string)p["fileId"]);
                    return Success(true);
                default:
                    return Error("ACTION_UNKNOWN");
            }
        }

        /// <summary>
        /// How the image files the OCR window offers begin: PNG, JPEG, GIF, BMP, TIFF (both byte
        /// orders), PCX, DCX, JPEG 2000 (file and code stream), DjVu and JBIG2.
        /// </summary>
        private static readonly byte[][] ImageStarts =
        {
            new byte[] { 0x89, 0x50, 0x4E, 0x47 }, new byte[] { 0xFF, 0xD8, 0xFF }, new byte[] { 0x47, 0x49, 0x46, 0x38 },
            new byte[] { 0x42, 0x4D }, new byte[] { 0x49, 0x49, 0x2A, 0x00 }, new byte[] { 0x4D, 0x4D, 0x00, 0x2A },
            new byte[] { 0x0A }, new byte[] { 0xB1, 0x68, 0xDE, 0x3A }, new byte[] { 0x00, 0x00, 0x00, 0x0C, 0x6A, 0x50, 0x20, 0x20 },
            new byte[] { 0xFF, 0x4F, 0xFF, 0x51 }, new byte[] { 0x41, 0x54, 0x26, 0x54 }, new byte[] { 0x97, 0x4A, 0x42, 0x32 }
        };

        private static bool Starts(byte[] file, byte[] start)
        {
            return file.Length >= start.Length && file.Take(start.Length).SequenceEqual(start);
        }

        /// <summary>A .docx whose one paragraph holds the given text.</summary>
        public static byte[] Docx(string text)
        {
            using (var zip = new ZipFile())
            using (var output = new MemoryStream())
            {
                zip.AddEntry("[Content_Types].xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                    "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                    "<Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>");
                zip.AddEntry("_rels/.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>");
                zip.AddEntry("word/document.xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\">" +
                    "<w:body><w:p><w:r><w:t xml:space=\"preserve\">" + WebUtility.HtmlEncode(text) + "</w:t></w:r></w:p></w:body></w:document>");
                zip.Save(output);
                return output.ToArray();
            }
        }

        private bool TryGetJob(Call call, out OcrJob job)
        {
            return _ocrJobs.TryGetValue((string)call.Parameters["fileId"] ?? "", out job) && job.Account == call.Account;
        }

        /// <summary>A one-page PDF that shows the given text.</summary>
        public static byte[] Pdf(string text)
        {
            string escaped = text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            string content = "BT /F1 12 Tf 72 720 Td (" + escaped + ") Tj ET";
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        /// <summary>
        /// Answers the GET and HEAD requests: speech audio, dictionary pages, the third-party
        /// sign-in page and offline-content downloads. False for any other request.
        /// </summary>
        private bool ServeFile(Call call, Response response)
        {
            string path = call.Request.Url.AbsolutePath;
            if (call.Request.HttpMethod != "GET" && call.Request.HttpMethod != "HEAD")
                return false;

            byte[] file;
            string type = "text/html";
            if (path.StartsWith("/tts/audio/") && _audio.TryGetValue(Path.GetFileNameWithoutExtension(path), out file))
                type = "audio/mpeg";
            else if (path.StartsWith("/dictionary/page/"))
                file = Encoding.UTF8.GetBytes("<html><body><h1>" + WebUtility.HtmlEncode(Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1))) + "</h1></body></html>");
            else if (path.StartsWith("/user/openIdLogin"))
                file = OpenIdLoginPage(call.Request.QueryString["provider"]);
            else if (path.EndsWith("/get.php"))
            {
                file = OfflineContent(call.Request.QueryString);
                if (file == null)
                {
                    response.StatusCode = 404;
                    file = new byte[0];
                }
                type = "application/zip";
            }
            else
                return false;

            int from = 0;
            var range = Regex.Match(call.Request.Headers["Range"] ?? "", @"bytes=(\d+)-");
            if (range.Success)
            {
                from = Math.Min(int.Parse(range.Groups[1].Value), file.Length);
                response.StatusCode = 206;
                response.Headers.Add("Content-Range: bytes " + from + "-" + (file.Length - 1) + "/" + file.Length);
            }
            response.ContentType = type;
            response.Body = file.Skip(from).ToArray();
            if (call.Request.HttpMethod == "HEAD")
            {
                response.HeadLength = response.Body.Length;
                response.Body = new byte[0];
            }
            return true;
        }

        /// <summary>
        /// The zip of a dictionary, general dictionary or voice, when the link is signed with the
        /// download secret; null otherwise.
        /// </summary>
        private byte[] OfflineContent(System.Collections.Specialized.NameValueCollection query)
        {
            string type = query["type"] ?? "", file = query["file"] ?? "", version = query["version"] ?? "";
            string hash;
            using (var md5 = MD5.Create())
                hash = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(type + file + DownloadSecret)).Select(b => b.ToString("x2")));
            if (!string.Equals(hash, query["hash"], StringComparison.OrdinalIgnoreCase))
                return null;

            string[] files;
            if (type == "dictionary")
                files = new[] { "1grams.dat", "2grams.dat", "3grams.dat", "abbreviations.txt", "constants.dat", "dictionary.dat", "lower-dictionary.dat" };
            else if (type == "generalDictionary")
                files = new[] { "index.db", "dictionary.dat" };
            else if (type == "voice")
            {
                // The voice whose download name was asked for, and the files the program checks.
                string voice = OfflineContentManager.Languages.Values.SelectMany(voices => voices)
                    .FirstOrDefault(name => OfflineContentHelper.GetVoiceDownloadUrl(name).Contains("&file=" + Uri.EscapeDataString(file) + "&"));
                if (voice == null)
                    return null;
                files = new[] { OfflineContentHelper.GetVoiceLangFilename(voice), "vox/" + OfflineContentHelper.GetVoiceVoxFilename(voice), OfflineContentHelper.VoiceDllSubFolder + "/" + OfflineContentHelper.GetVoiceDllFilename(voice) };
            }
            else
                return null;

            using (var zip = new ZipFile())
            using (var output = new MemoryStream())
            {
                foreach (var name in files)
                    zip.AddEntry(name, Encoding.UTF8.GetBytes(type + " " + file + " " + name));
                zip.AddEntry("version.txt", version);
                zip.Save(output);
                return output.ToArray();
            }
        }
    }
}
