// Stand-in for the WeldaVio web service: a small HTTP server that answers the API calls of
// ApiRequests (POST {service}/{action}, form field "parameters" with JSON), the offline-content
// downloads (get.php), the speech audio and the version check. It is meant to be used as the
// HTTP proxy of the client, so it answers whatever host the request names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Web;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace WeldaVio.Stubs.Server
{
    public partial class StubServer : IDisposable
    {
        private TcpListener _listener;
        private readonly object _lock = new object();

        /// <summary>The version the version check answers as the newest.</summary>
        public string LatestVersion { get; set; } = "1.0.0";

        /// <summary>
        /// Listens on the port of the loopback address; port 0 takes a free one. Returns the port.
        /// </summary>
        public int Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "StubServer" }.Start();
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        public void Dispose()
        {
            _listener?.Stop();
        }

        private void Listen()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        /// <summary>An HTTP request as it came in (absolute URI, as sent to a proxy).</summary>
        public class Request
        {
            public string HttpMethod;
            public Uri Url;
            public NameValueCollection Headers = new NameValueCollection();
            public NameValueCollection QueryString;
            public byte[] Body;

            public string ContentType { get { return Headers["Content-Type"]; } }

            public string Cookie(string name)
            {
                foreach (var cookie in (Headers["Cookie"] ?? "").Split(';'))
                {
                    var pair = cookie.Trim().Split(new[] { '=' }, 2);
                    if (pair.Length == 2 && pair[0] == name)
                        return pair[1];
                }
                return null;
            }
        }

        public class Response
        {
            public int StatusCode = 200;
            public string ContentType = "application/json";
            public List<string> Headers = new List<string>();
            public byte[] Body = new byte[0];
            /// <summary>Content-Length sent for a HEAD request, whose body stays empty.</summary>
            public long? HeadLength;
        }

        /// <summary>One incoming call: its route, parameters, uploaded file and session.</summary>
        public class Call
        {
            public Request Request;
            public string Service;
            public string Action;
            public JObject Parameters = new JObject();
            public Dictionary<string, string> Form = new Dictionary<string, string>();
            public string FileName;
            public byte[] File;
            public Account Account;
            public string SessionId;
            /// <summary>A file answered instead of JSON.</summary>
            public byte[] ResponseFile;
            public string ResponseType;

            /// <summary>The scheme and host the client called, e.g. "http://services.garvetec.example".</summary>
            public string BaseUrl
            {
                get { return Request.Url.Scheme + "://" + Request.Url.Host; }
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var response = new Response();
                try
                {
                    var call = ReadCall(ReadRequest(stream));
                    lock (_lock)
                    {
                        KeepMachineId(call, response);
                        if (!ServeFile(call, response))
                        {
                            var json = Dispatch(call);
                            if (call.ResponseFile != null && json == null)
                            {
                                response.Body = call.ResponseFile;
                                response.ContentType = call.ResponseType;
                            }
                            else
                                response.Body = Encoding.UTF8.GetBytes(json.ToString(Newtonsoft.Json.Formatting.None));
                        }
                    }
                }
                catch (Exception ex)
                {
                    response.StatusCode = 500;
                    response.ContentType = "text/plain";
                    response.Body = Encoding.UTF8.GetBytes(ex.Message);
                }
                WriteResponse(stream, response);
            }
        }

        private static Request ReadRequest(Stream stream)
        {
            var head = new List<byte>();
            while (head.Count < 4 || !(head[head.Count - 4] == '\r' && head[head.Count - 3] == '\n' && head[head.Count - 2] == '\r' && head[head.Count - 1] == '\n'))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    throw new IOException("Connection closed");
                head.Add((byte)b);
            }
            var lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var first = lines[0].Split(' ');
            var request = new Request { HttpMethod = first[0] };
            foreach (var line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                request.Headers.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
            }
            request.Url = first[1].StartsWith("/") ? new Uri("http://" + request.Headers["Host"] + first[1]) : new Uri(first[1]);
            request.QueryString = HttpUtility.ParseQueryString(request.Url.Query);

            int length = int.Parse(request.Headers["Content-Length"] ?? "0");
            request.Body = new byte[length];
            for (int read = 0; read < length;)
            {
                int count = stream.Read(request.Body, read, length - read);
                if (count <= 0)
                    throw new IOException("Connection closed");
                read += count;
            }
            return request;
        }

        private static void WriteResponse(Stream stream, Response response)
        {
            var head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(response.StatusCode).Append(response.StatusCode < 300 ? " OK" : " Error").Append("\r\n");
            head.Append("Content-Type: ").Append(response.ContentType).Append("\r\n");
            head.Append("Content-Length: ").Append(response.HeadLength ?? response.Body.Length).Append("\r\n");
            head.Append("Connection: close\r\n");
            foreach (var header in response.Headers)
                head.Append(header).Append("\r\n");
            head.Append("\r\n");
            var bytes = Encoding.ASCII.GetBytes(head.ToString());
            stream.Write(bytes, 0, bytes.Length);
            stream.Write(response.Body, 0, response.Body.Length);
        }

        private static Call ReadCall(Request request)
        {
            var call = new Call { Request = request };
            var path = request.Url.AbsolutePath.Trim('/').Split('/');
            call.Service = path.Length > 0 ? path[0] : "";
            call.Action = path.Length > 1 ? path[1] : "";

            byte[] body = request.Body;

            string contentType = request.ContentType ?? "";
            if (contentType.StartsWith("multipart/form-data"))
                ReadMultipart(call, body, contentType.Substring(contentType.IndexOf("boundary=") + 9));
            else
                foreach (var pair in Encoding.UTF8.GetString(body).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int equals = pair.IndexOf('=');
                    if (equals > 0)
                        call.Form[Uri.UnescapeDataString(pair.Substring(0, equals))] = Uri.UnescapeDataString(pair.Substring(equals + 1).Replace('+', ' '));
                }

            string json;
            if (call.Form.TryGetValue("parameters", out json) && json != "")
                call.Parameters = JObject.Parse(json);
            call.SessionId = request.Headers["GarveTec-User-Session-ID"];
            return call;
        }

        private static void ReadMultipart(Call call, byte[] body, string boundary)
        {
            var text = Encoding.GetEncoding("ISO-8859-1").GetString(body);
            foreach (var part in text.Split(new[] { "--" + boundary }, StringSplitOptions.None))
            {
                int headerEnd = part.IndexOf("\r\n\r\n");
                if (headerEnd < 0)
                    continue;
                string headers = part.Substring(0, headerEnd);
                string content = part.Substring(headerEnd + 4);
                if (content.EndsWith("\r\n"))
                    content = content.Substring(0, content.Length - 2);
                string name = Between(headers, "name=\"", "\"");
                string fileName = headers.Contains("filename=\"") ? Between(headers, "filename=\"", "\"") : null;
                byte[] bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(content);
                if (fileName != null)
                {
                    call.FileName = fileName;
                    call.File = bytes;
                }
                else
                    call.Form[name] = Encoding.UTF8.GetString(bytes);
            }
        }

        private static string Between(string text, string start, string end)
        {
            int from = text.IndexOf(start) + start.Length;
            return text.Substring(from, text.IndexOf(end, from) - from);
        }

        /// <summary>
        /// Gives a client without a machine id one, as the MID cookie of the base domain.
        /// </summary>
        private static void KeepMachineId(Call call, Response response)
        {
            if (string.IsNullOrEmpty(call.Request.Cookie("MID")))
            {
                string host = call.Request.Url.Host;
                string domain = host.StartsWith("services.") ? host.Substring("services.".Length) : host;
                response.Headers.Add("Set-Cookie: MID=" + Guid.NewGuid().ToString("N") + "; Domain=" + domain + "; Path=/");
            }
        }

        private JObject Dispatch(Call call)
        {
            if (!PublicActions.Contains(call.Service + "/" + call.Action) && call.Service != "stats")
            {
                if (string.IsNullOrEmpty(call.SessionId))
                    return Error("USER_SID_NOT_SET");
                Session session;
                if (!_sessions.TryGetValue(call.SessionId, out session) || session.Expired)
                    return Error("USER_SID_INVALID");
                call.Account = session.Account;
            }

            switch (call.Service)
            {
                case "license": return License(call);
                case "user": return User(call);
                case "profile": return Profile(call);
                case "prediction": return Prediction(call);
                case "dictionary": return Dictionary(call);
                case "tts": return Speech(call);
                case "ocr": return Ocr(call);
                case "application": return Application(call);
                case "stats": return Success(null);
                default: return Error("SERVICE_UNKNOWN");
            }
        }

        private static readonly HashSet<string> PublicActions = new HashSet<string>
        {
            "license/activateSolmerixLicense", "user/usernameAvailable", "user/login", "user/solmerixLogin",
            "user/validateSession", "user/extendSession", "user/forgotUsernameOrPassword",
            "user/getOpenIdLoginUrl", "application/getLatestVersion"
        };

        public static JObject Success(JToken data)
        {
            return new JObject { { "status", "success" }, { "data", data } };
        }

        public static JObject Error(string code)
        {
            return new JObject { { "status", "error" }, { "errorCode", code }, { "errorMessage", code.Replace('_', ' ').ToLowerInvariant() } };
        }
    }
}
