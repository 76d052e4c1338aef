// Stand-in for the platforms' servers: one request and its answer, as the stand-in's parts see them.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public class Exchange
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly NameValueCollection headers = new NameValueCollection();
        private readonly NameValueCollection responseHeaders = new NameValueCollection();

        /// <summary>Reads one HTTP/1.1 request: request line, headers and a body of Content-Length or chunks.</summary>
        public Exchange(TcpClient client)
        {
            this.client = client;
            stream = client.GetStream();
            var lines = ReadHead().Split(new[] { "\r\n" }, StringSplitOptions.None);
            var requestLine = lines[0].Split(' ');
            foreach (var line in lines.Skip(1).Where(o => o.Contains(":")))
                headers.Add(line.Substring(0, line.IndexOf(':')).Trim(), line.Substring(line.IndexOf(':') + 1).Trim());
            Method = requestLine[0];
            var url = new Uri("http://127.0.0.1" + requestLine[1]);
            Target = requestLine[1];
            Path = Regex.Replace(url.AbsolutePath, "/{2,}", "/");
            Query = HttpUtility.ParseQueryString(url.Query);
            if (string.Equals(Header("Expect"), "100-continue", StringComparison.OrdinalIgnoreCase))
                Write("HTTP/1.1 100 Continue\r\n\r\n");
            Body = Encoding.UTF8.GetString(ReadBody());
        }

        /// <summary>Path and query as the request line gave them.</summary>
        public string Target { get; }

        public string Method { get; }
        public string Path { get; }
        public NameValueCollection Query { get; }
        public string Body { get; }
        public bool Answered { get; private set; }

        public string Header(string name) => headers[name];

        /// <summary>User and password of a Basic Authorization header, or null.</summary>
        public string[] BasicCredentials()
        {
            var header = Header("Authorization");
            if (header == null || !header.StartsWith("Basic "))
                return null;
            var text = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6)));
            var colon = text.IndexOf(':');
            return colon < 0 ? null : new[] { text.Substring(0, colon), text.Substring(colon + 1) };
        }

        public string BearerToken()
        {
            var header = Header("Authorization");
            return header != null && header.StartsWith("Bearer ") ? header.Substring(7) : null;
        }

        /// <summary>Form fields of an application/x-www-form-urlencoded body.</summary>
        public NameValueCollection Form() => HttpUtility.ParseQueryString(Body);

        public JToken JsonBody() => JToken.Parse(Body);

        public void AddHeader(string name, string value) => responseHeaders[name] = value;

        public bool Json(int status, object body) => Send(status, "application/json", JsonConvert.SerializeObject(body));

        /// <summary>
        /// Each answer carries Connection: close, and Serve closes the socket after it, so one
        /// connection carries one request, unlike HTTP/1.1 servers, which keep connections open by
        /// default.
        /// </summary>
        public bool Send(int status, string contentType, string text)
        {
            Answered = true;
            var data = Encoding.UTF8.GetBytes(text ?? "");
            var head = new StringBuilder($"HTTP/1.1 {status} {HttpWorkerRequest.GetStatusDescription(status)}\r\n");
            head.Append($"Content-Type: {contentType}; charset=utf-8\r\nContent-Length: {data.Length}\r\nConnection: close\r\n");
            foreach (var name in responseHeaders.AllKeys)
                head.Append($"{name}: {responseHeaders[name]}\r\n");
            Write(head + "\r\n");
            stream.Write(data, 0, data.Length);
            return true;
        }

        public bool Redirect(string location)
        {
            AddHeader("Location", location);
            return Send(302, "text/plain", location);
        }

        public void Close()
        {
            stream.Flush();
            client.Close();
        }

        private void Write(string text)
        {
            var data = Encoding.ASCII.GetBytes(text);
            stream.Write(data, 0, data.Length);
        }

        private string ReadHead()
        {
            var head = new List<byte>();
            while (head.Count < 4 || head[head.Count - 1] != '\n' || head[head.Count - 3] != '\n')
            {
                var next = stream.ReadByte();
                if (next < 0)
                    break;
                head.Add((byte)next);
            }
            return Encoding.ASCII.GetString(head.ToArray());
        }

        private string ReadLine()
        {
            var line = new StringBuilder();
            for (var next = stream.ReadByte(); next >= 0 && next != '\n'; next = stream.ReadByte())
                line.Append((char)next);
            return line.ToString().Trim();
        }

        private byte[] ReadBody()
        {
            if (string.Equals(Header("Transfer-Encoding"), "chunked", StringComparison.OrdinalIgnoreCase))
            {
                var body = new List<byte>();
                // Chunk-size lines are read as bare hexadecimal. A size line with a chunk
                // extension, which HTTP/1.1 allows, makes the conversion throw, and trailer fields
                // after the last chunk are left unread.
                for (var size = Convert.ToInt32(ReadLine(), 16); size > 0; size = Convert.ToInt32(ReadLine(), 16))
                {
                    body.AddRange(ReadExactly(size));
                    ReadLine();
                }
                return body.ToArray();
            }
            int length;
            return ReadExactly(int.TryParse(Header("Content-Length"), out length) ? length : 0);
        }

        private byte[] ReadExactly(int length)
        {
            var data = new byte[length];
            for (int read = 0, got; read < length; read += got)
                if ((got = stream.Read(data, read, length - read)) <= 0)
                    break;
            return data;
        }

        /// <summary>Path segments after the given prefix, or null when the path does not start with it.</summary>
        public string[] Under(string prefix)
        {
            if (!Path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return null;
            return Path.Substring(prefix.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public int QueryInt(string name, int otherwise)
        {
            int value;
            return int.TryParse(Query[name], out value) ? value : otherwise;
        }

        public bool Has(string name) => Query.AllKeys.Contains(name);
    }
}
