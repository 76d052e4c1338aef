using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;

namespace Example
{
    /// <summary>
    /// Sends the requests for a platform's fixed host (BaseLinker, Allegro) to another address,
    /// through WebRequest.RegisterPrefix; the API classes stay as they are.
    /// </summary>
    public class FixedHost : IWebRequestCreate
    {
        private static readonly ConcurrentDictionary<string, string> Routes = new ConcurrentDictionary<string, string>();

        public static void Route(string prefix, string url)
        {
            Routes[prefix] = url.TrimEnd('/');
            WebRequest.RegisterPrefix(prefix, new FixedHost());
        }

        public WebRequest Create(Uri uri)
        {
            var route = Routes.Where(o => uri.AbsoluteUri.StartsWith(o.Key)).OrderByDescending(o => o.Key.Length).First();
            return WebRequest.CreateDefault(new Uri(route.Value + uri.PathAndQuery));
        }
    }
}
