// Stand-in for Shoper's REST API (/webapi/rest/) as ShoperApi calls it: Basic sign-in giving a bearer token,
// lists with page, limit, order and the JSON filters parameter, single reads, product-stock updates,
// and the X-Shop-Api-Limit / X-Shop-Api-Calls headers of a leaky bucket on every answer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public class Shoper
    {
        private const int Limit = 10;

        private static readonly Dictionary<string, string> Ids = new Dictionary<string, string>
        {
            { "orders", "order_id" }, { "order-products", "id" }, { "statuses", "status_id" }, { "payments", "payment_id" },
            { "shippings", "shipping_id" }, { "currencies", "currency_id" }, { "options", "option_id" },
            { "option-values", "ovalue_id" }, { "products", "product_id" }, { "product-stocks", "stock_id" }
        };

        private readonly JToken data;
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly CallBucket bucket = new CallBucket();

        public Shoper(JToken data)
        {
            this.data = data;
        }

        public bool Handle(Exchange exchange)
        {
            var path = exchange.Under("/webapi/rest/");
            if (path == null || data == null || path.Length == 0)
                return false;
            exchange.AddHeader("X-Shop-Api-Limit", Limit.ToString());
            exchange.AddHeader("X-Shop-Api-Calls", bucket.Drip().ToString());

            if (path[0] == "auth" && exchange.Method == "POST")
            {
                var credentials = exchange.BasicCredentials();
                if (credentials == null || !data["users"].Any(o => (string)o["login"] == credentials[0] && (string)o["password"] == credentials[1]))
                    return Error(exchange, 401, "unauthorized_client", "Nieprawidłowy login lub hasło");
                var token = Guid.NewGuid().ToString("N");
                // Tokens are kept for the server's whole life and never expire here, despite the
                // expires_in given, while Shoper's tokens stop working once that time has passed.
                tokens.Add(token);
                return exchange.Json(200, new { access_token = token, expires_in = 2592000, token_type = "bearer" });
            }
            if (!tokens.Contains(exchange.BearerToken() ?? ""))
                return Error(exchange, 401, "invalid_token", "Brak autoryzacji");
            if (!Ids.ContainsKey(path[0]))
                return Error(exchange, 404, "not_found", "Nieznany zasób");

            var records = Resource(path[0]);
            if (path.Length == 2)
            {
                var record = records.FirstOrDefault(o => Records.Same(o[Ids[path[0]]], path[1]));
                if (record == null)
                    return Error(exchange, 404, "object_not_found", "Obiekt nie istnieje");
                if (exchange.Method == "PUT")
                {
                    record.Merge(exchange.JsonBody());
                    return exchange.Json(200, 1);
                }
                return exchange.Json(200, record);
            }

            var filters = JObject.Parse(exchange.Query["filters"] ?? "{}");
            var list = records.Where(o => filters.Properties().All(f => Matches(o.SelectToken(f.Name), f.Value))).ToList();
            if (!list.Any() && path[0] == "orders")
                return Error(exchange, 404, "object_not_found", "Brak zamówień");
            var order = (exchange.Query["order"] ?? Ids[path[0]]).Split(' ');
            var limit = Math.Min(50, exchange.QueryInt("limit", 10));
            var page = exchange.QueryInt("page", 1);
            return exchange.Json(200, new
            {
                count = list.Count,
                pages = (int)Math.Ceiling(list.Count / (double)limit),
                page,
                list = list.SortBy(order[0].TrimStart('-'), order[0].StartsWith("-") || order.Last() == "desc").Page(page, limit)
            });
        }

        /// <summary>A resource's records; a product carries its main stock (extended = 0) as "stock".</summary>
        private IEnumerable<JObject> Resource(string resource)
        {
            if (resource != "products")
                return data.Items(resource);
            return data.Items("products").Select(o =>
            {
                var product = (JObject)o.DeepClone();
                product["stock"] = data.Items("product-stocks").FirstOrDefault(s => Records.Same(s["product_id"], (string)o["product_id"]) && (int)s["extended"] == 0);
                return product;
            });
        }

        private static bool Matches(JToken token, JToken condition)
        {
            if (!(condition is JObject))
                return Records.Same(token, Records.Text(condition));
            return ((JObject)condition).Properties().All(o =>
            {
                var value = Records.Text(o.Value);
                var compared = Records.Comparer.Compare(token, value);
                switch (o.Name)
                {
                    case "$eq": return compared == 0;
                    case "$ne": return compared != 0;
                    case "$gt": return compared > 0;
                    case "$ge": return compared >= 0;
                    case "$lt": return compared < 0;
                    case "$le": return compared <= 0;
                    case "$in": return o.Value.Any(v => Records.Same(token, Records.Text(v)));
                    case "$like":
                        var pattern = "^" + string.Join(".*", value.Split('%').Select(Regex.Escape)) + "$";
                        return Regex.IsMatch(Records.Text(token) ?? "", pattern, RegexOptions.IgnoreCase);
                }
                return false;
            });
        }

        private static bool Error(Exchange exchange, int status, string error, string description)
        {
            return exchange.Json(status, new { error, error_description = description });
        }
    }
}
