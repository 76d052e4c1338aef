// Stand-in for the platforms' servers: filters, sort and paging over a platform's records in the store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public static class Records
    {
        public static IEnumerable<JObject> Page(this IEnumerable<JObject> records, int page, int perPage)
        {
            return records.Skip(Math.Max(0, page - 1) * perPage).Take(perPage);
        }

        public static IEnumerable<JObject> SortBy(this IEnumerable<JObject> records, string field, bool descending)
        {
            if (string.IsNullOrEmpty(field))
                return records;
            return descending
                ? records.OrderByDescending(o => o.SelectToken(field), Comparer)
                : records.OrderBy(o => o.SelectToken(field), Comparer);
        }

        /// <summary>Numbers (also sent as strings) compare by value, other values as text.</summary>
        public static readonly IComparer<JToken> Comparer = Comparer<JToken>.Create((a, b) =>
        {
            decimal x, y;
            if (decimal.TryParse(Text(a), NumberStyles.Number, CultureInfo.InvariantCulture, out x)
                && decimal.TryParse(Text(b), NumberStyles.Number, CultureInfo.InvariantCulture, out y))
                return x.CompareTo(y);
            return string.CompareOrdinal(Text(a), Text(b));
        });

        public static string Text(JToken token)
        {
            return token == null || token.Type == JTokenType.Null ? null : Convert.ToString(((token as JValue)?.Value) ?? token.ToString(), CultureInfo.InvariantCulture);
        }

        public static bool Same(JToken token, string value)
        {
            return Comparer.Compare(token, value) == 0;
        }

        public static bool Contains(JToken token, string text)
        {
            return (Text(token) ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static IEnumerable<JObject> Items(this JToken section, string name)
        {
            return ((JArray)section[name]).Cast<JObject>();
        }
    }
}
