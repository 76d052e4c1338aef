// Stand-in for the platforms' servers: one request and its answer, as the stand-in's parts see them.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public class Exchange
    {
        private readonly HttpListenerContext context;

        public Exchange(HttpListenerContext context)
        {
            this.context = context;
            Method = context.Request.HttpMethod;
            Path = Regex.Replace(context.Request.Url.AbsolutePath, "/{2,}", "/");
            Query = HttpUtility.ParseQueryString(context.Request.Url.Query);
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                Body = reader.ReadToEnd();
        }

        public string Method { get; }
        public string Path { get; }
        public NameValueCollection Query { get; }
        public string Body { get; }
        public int Status { get; private set; } = 404;
        public bool Answered { get; private set; }

        public string Header(string name) => context.Request.Headers[name];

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

        public void AddHeader(string name, string value) => context.Response.Headers[name] = value;

        public bool Json(int status, object body) => Send(status, "application/json", JsonConvert.SerializeObject(body));

        public bool Send(int status, string contentType, string text)
        {
            Status = status;
            Answered = true;
            var data = Encoding.UTF8.GetBytes(text ?? "");
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType + "; charset=utf-8";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            return true;
        }

        public bool Redirect(string location)
        {
            AddHeader("Location", location);
            return Send(302, "text/plain", location);
        }

        public void Close() => context.Response.Close();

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
