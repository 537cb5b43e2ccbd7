using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace WeldaVio.Helpers
{
    /// <summary>
    /// A multipart/form-data POST of text values and files.
    /// </summary>
    public class HttpFormUpload
    {
        private readonly string _url;
        private readonly List<KeyValuePair<string, string>> _values = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, string>> _files = new List<KeyValuePair<string, string>>();

        public CookieContainer CookieContainer { get; set; }
        public WebHeaderCollection Headers { get; private set; } = new WebHeaderCollection();

        public HttpFormUpload(string url)
        {
            _url = url;
        }

        public void SetValue(string name, string value)
        {
            _values.Add(new KeyValuePair<string, string>(name, value));
        }

        public void AttachFile(string name, string filePath)
        {
            _files.Add(new KeyValuePair<string, string>(name, filePath));
        }

        public HttpWebResponse Submit()
        {
            // A fresh random boundary, so it is not expected inside any part's content.
            string boundary = "----WeldaVio" + Guid.NewGuid().ToString("N");
            HttpWebRequest request = WebRequestFactory.CreateWebRequest(_url);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.CookieContainer = CookieContainer;
            // The caller's Headers are added to the request's own headers.
            request.Headers.Add(Headers);

            // The body is built in memory so that ContentLength is known before sending; each file
            // is read into memory whole.
            using (var body = new MemoryStream())
            {
                foreach (var value in _values)
                {
                    // Names and values are written as UTF-8.
                    Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + value.Key + "\"\r\n\r\n" + value.Value + "\r\n");
                }
                foreach (var file in _files)
                {
                    // Only the file name is sent, not its folder.
                    Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + file.Key + "\"; filename=\"" + Path.GetFileName(file.Value) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                    byte[] content = File.ReadAllBytes(file.Value);
                    body.Write(content, 0, content.Length);
                    Write(body, "\r\n");
                }
                // The boundary followed by -- ends the body.
                Write(body, "--" + boundary + "--\r\n");

                request.ContentLength = body.Length;
                using (Stream requestStream = request.GetRequestStream())
                {
                    body.WriteTo(requestStream);
                }
            }

            // GetResponse throws WebException for error status codes instead of returning them.
            return (HttpWebResponse)request.GetResponse();
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
