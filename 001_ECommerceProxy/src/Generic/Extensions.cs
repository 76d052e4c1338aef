/*
 * Helpers for talking to a platform's HTTP API. They build query strings through the API's
 * registered formatters and rename generic sort and filter fields to API names taken from OrderBy
 * attributes. They read and write JSON with one shared set of Newtonsoft settings, plus small
 * conversions for URLs, Base64, Unix time, chunking and sort direction. The response readers chain
 * together: the WebResponse overload reads the text, optionally saves it to a file, then parses it
 * through the string overload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Generic
{
    public static class Extensions
    {
        // Newtonsoft.Json honoruje [DataContract]/[DataMember] modeli; daty zostają tekstem tam, gdzie model ma string
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            DateParseHandling = DateParseHandling.None
        };

        /// <summary>
        /// Dokleja do zasobu części zapytania, każdą w formacie, który API rejestruje dla jej typu
        /// </summary>
        public static string MakeQuery(this IApi api, string resource, params IUrlFormattable[] formattables)
        {
            var formatters = api.Formatters;
            // A null array counts as empty and null items are skipped. Each remaining part is
            // formatted by the formatter registered for its exact type, where an unregistered type
            // throws NotSupportedException, and empty fragments are dropped.
            var parts = (formattables ?? new IUrlFormattable[0])
                .Where(o => o != null)
                .Select(o => formatters.Format(o))
                .Where(o => !string.IsNullOrEmpty(o))
                .ToArray();
            // With no usable parts the resource comes back unchanged, with no trailing "?".
            if (!parts.Any())
                return resource;
            // "&" is used when the resource already has a query: "orders?x=1" with parts "a=1" and
            // "b=2" gives "orders?x=1&a=1&b=2".
            return resource + (resource.Contains("?") ? "&" : "?") + string.Join("&", parts);
        }

        public static void MapToApiProperties<T>(this PageQuery pageQuery)
        {
            // Rewrites each sort field in place, so the caller's query object changes; T is the
            // model type whose properties carry OrderBy.
            foreach (var sortOrder in pageQuery.Order)
                sortOrder.Order = MapToApiProperty<T>(sortOrder.Order);
        }

        public static void MapToApiProperties<T>(this FilterQuery filterQuery)
        {
            foreach (var filter in filterQuery.Filters)
                filter.Field = MapToApiProperty<T>(filter.Field);
        }

        private static string MapToApiProperty<T>(string name)
        {
            // Matches the property name exactly, case-sensitively. With Order, "Total" becomes
            // "sum", "Email" has no OrderBy and stays "Email", and null stays null.
            var attribute = typeof(T).GetProperty(name ?? "")?.GetCustomAttribute<OrderByAttribute>();
            return attribute?.Name ?? name;
        }

        public static string ReadString(this WebResponse response, string rawResponsePath = null)
        {
            // Reads the whole stream as UTF-8 whatever charset the response declares; the response
            // is not disposed here, while GetResponse<T> disposes its own.
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return SaveRawResponse(reader.ReadToEnd(), rawResponsePath);
        }

        public static T ReadObject<T>(this WebResponse response, string rawResponsePath = null)
        {
            return response.ReadString(rawResponsePath).ReadObject<T>();
        }

        public static T ReadObject<T>(this HttpResponseMessage response, string rawResponsePath = null)
        {
            // Blocks on the asynchronous read through Result.
            return SaveRawResponse(response.Content.ReadAsStringAsync().Result, rawResponsePath).ReadObject<T>();
        }

        public static T ReadObject<T>(this string text)
        {
            // Null or empty text returns default(T), for example null for a class, without calling
            // the deserializer.
            if (string.IsNullOrEmpty(text))
                return default(T);
            return JsonConvert.DeserializeObject<T>(text, JsonSettings);
        }

        public static string WriteObject<T>(this T value)
        {
            return JsonConvert.SerializeObject(value, JsonSettings);
        }

        private static string SaveRawResponse(string text, string rawResponsePath)
        {
            // The file is overwritten on each call, and the text is returned unchanged so the call
            // can sit inside a chain.
            if (!string.IsNullOrEmpty(rawResponsePath))
                File.WriteAllText(rawResponsePath, text, Encoding.UTF8);
            return text;
        }

        public static WebRequest WithContent(this WebRequest request, string content)
        {
            var data = Encoding.UTF8.GetBytes(content);
            // ContentLength is the UTF-8 byte count, not the character count: "zł" is 3 bytes.
            request.ContentLength = data.Length;
            // Writing opens the request stream, so this must happen before GetResponse.
            using (var stream = request.GetRequestStream())
                stream.Write(data, 0, data.Length);
            return request;
        }

        public static T GetResponse<T>(this WebRequest request)
        {
            using (var response = request.GetResponse())
                return response.ReadObject<T>();
        }

        public static string Combine(this string url, params string[] paths)
        {
            return paths.Aggregate(url.TrimEnd('/'), (current, path) => current + "/" + path.Trim('/'));
        }

        public static string Base64Encode(string plainText)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }

        public static long ToUnixTimestamp(this DateTime dateTime)
        {
            // A DateTime of Local or Unspecified kind is read with the local time-zone offset;
            // UnixTimeStampToDateTime also returns local time.
            return new DateTimeOffset(dateTime).ToUnixTimeSeconds();
        }

        public static DateTime UnixTimeStampToDateTime(this long unixTimeStamp)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixTimeStamp).LocalDateTime;
        }

        public static IEnumerable<List<T>> ChunkBy<T>(this IEnumerable<T> source, int chunkSize)
        {
            // Items are grouped by index / chunkSize, so 5 items with size 2 give [0,1], [2,3],
            // [4]. The grouping runs lazily, and chunkSize 0 throws DivideByZeroException when the
            // result is enumerated.
            return source.Select((item, index) => new { item, index })
                .GroupBy(o => o.index / chunkSize)
                .Select(g => g.Select(o => o.item).ToList());
        }

        public static string ToSqlCamelCaseString(this SortDirection direction)
        {
            // Any value other than Descending gives the ascending form.
            return direction == SortDirection.Descending ? "Desc" : "Asc";
        }

        public static string ToSqlLowerCaseString(this SortDirection direction)
        {
            return direction == SortDirection.Descending ? "desc" : "asc";
        }
    }
}
