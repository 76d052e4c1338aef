// Stand-in for Shopify's Admin REST API 2020-07 as ShopifyApi calls it: the access token checked, orders,
// products and variants with counts and single reads, equality filters, cursor paging (page_info in the Link
// header) and the call-limit header of a leaky bucket per token.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public class Shopify
    {
        private const string Prefix = "/admin/api/2020-07/";
        private const int BucketSize = 40;
        /// <summary>
        /// fields is skipped as a filter and otherwise ignored, so whole records come back, unlike
        /// Shopify, which returns only the named fields.
        /// </summary>
        private static readonly string[] NotFilters = { "limit", "page_info", "status", "order", "fields" };

        private readonly JToken data;
        private readonly Dictionary<string, CallBucket> buckets = new Dictionary<string, CallBucket>();

        public Shopify(JToken data)
        {
            this.data = data;
        }

        public bool Handle(Exchange exchange)
        {
            var path = exchange.Under(Prefix);
            if (path == null || data == null || path.Length == 0)
                return false;
            var token = exchange.Header("X-Shopify-Access-Token");
            if (!data["access_tokens"].Any(o => (string)o == token))
                return exchange.Json(401, new { errors = "[API] Invalid API key or access token (unrecognized login or wrong password)" });
            if (!buckets.ContainsKey(token))
                buckets[token] = new CallBucket();
            exchange.AddHeader("X-Shopify-Shop-Api-Call-Limit", buckets[token].Drip() + "/" + BucketSize);

            var resource = path[0];
            var last = path[path.Length - 1].Replace(".json", "");
            IEnumerable<JObject> records;
            switch (resource.Replace(".json", ""))
            {
                case "orders":
                    records = data.Items("orders");
                    break;
                case "products":
                    records = data.Items("products");
                    break;
                case "variants":
                    records = data.Items("products").SelectMany(o => o["variants"].Cast<JObject>());
                    break;
                default:
                    return exchange.Json(404, new { errors = "Not Found" });
            }
            var single = resource.Replace(".json", "").TrimEnd('s');
            if (path.Length == 2 && last != "count")
            {
                var record = records.FirstOrDefault(o => Records.Same(o["id"], last));
                return record == null ? exchange.Json(404, new { errors = "Not Found" }) : exchange.Json(200, new JObject { [single] = record });
            }

            var query = exchange.Query;
            var offset = 0;
            if (exchange.Has("page_info"))
            {
                if (query.AllKeys.Any(o => o != "page_info" && o != "limit"))
                    return exchange.Json(400, new { errors = new { page_info = "page_info cannot be used with other parameters than limit" } });
                var cursor = Encoding.UTF8.GetString(Convert.FromBase64String(query["page_info"])).Split('|');
                offset = int.Parse(cursor[0]);
                query = HttpUtility.ParseQueryString(cursor[1]);
            }

            if (single == "order")
            {
                var status = query["status"] ?? "open";
                records = records.Where(o => status == "any"
                    || status == "cancelled" && o["cancelled_at"] != null
                    || status == "closed" && o["closed_at"] != null
                    || status == "open" && o["closed_at"] == null && o["cancelled_at"] == null);
            }
            // Each remaining parameter becomes an equality test on the field of that name;
            // Shopify's own list and range parameters such as ids, since_id or created_at_min are
            // not interpreted this way here.
            foreach (var key in query.AllKeys.Where(o => o != null && !NotFilters.Contains(o)))
                records = records.Where(o => Records.Same(o[key], query[key])).ToList();

            if (last == "count")
                return exchange.Json(200, new { count = records.Count() });

            var order = (query["order"] ?? "id asc").Split(' ');
            var limit = Math.Min(250, exchange.QueryInt("limit", 50));
            var all = records.SortBy(order[0], order.Length > 1 && order[1] == "desc").ToList();
            var links = new List<string>();
            if (offset > 0)
                links.Add(Link(exchange, query, Math.Max(0, offset - limit), limit, "previous"));
            if (offset + limit < all.Count)
                links.Add(Link(exchange, query, offset + limit, limit, "next"));
            if (links.Any())
                exchange.AddHeader("Link", string.Join(", ", links));
            return exchange.Json(200, new JObject { [single + "s"] = new JArray(all.Skip(offset).Take(limit)) });
        }

        private static string Link(Exchange exchange, System.Collections.Specialized.NameValueCollection query, int offset, int limit, string rel)
        {
            var cursor = Convert.ToBase64String(Encoding.UTF8.GetBytes(offset + "|" + query));
            return $"<http://127.0.0.1{exchange.Path}?limit={limit}&page_info={HttpUtility.UrlEncode(cursor)}>; rel=\"{rel}\"";
        }
    }
}
