// Stand-in for WooCommerce's legacy REST API v3 (/wc-api/v3/), as WooCommerceLegacyApi calls it:
// Basic auth with the consumer key and secret, orders and products with their counts, stock and price updates.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public class WooCommerce
    {
        private readonly JToken data;

        public WooCommerce(JToken data)
        {
            this.data = data;
        }

        public bool Handle(Exchange exchange)
        {
            var path = exchange.Under("/wc-api/v3/");
            if (path == null || data == null)
                return false;
            // Basic credentials are accepted over plain HTTP here, while the legacy API takes
            // Basic auth only over HTTPS and asks for OAuth 1.0a signatures over HTTP.
            var credentials = exchange.BasicCredentials();
            if (credentials == null || credentials[0] != (string)data["consumer_key"] || credentials[1] != (string)data["consumer_secret"])
                return Error(exchange, 401, "woocommerce_api_authentication_error", "Consumer Key is invalid");
            switch (path.FirstOrDefault())
            {
                case "orders":
                    return Answer(exchange, path, "order", Orders(exchange));
                case "products":
                    return Answer(exchange, path, "product", Products(exchange));
            }
            return Error(exchange, 404, "woocommerce_api_no_route", "No route was found matching the URL and request method");
        }

        private IEnumerable<JObject> Orders(Exchange exchange)
        {
            var status = exchange.Query["status"] ?? "any";
            var search = exchange.Query["search"];
            return data.Items("orders")
                .Where(o => status == "any" || (string)o["status"] == status)
                .Where(o => search == null || new[] { o["id"], o["customer"]?["email"], o["billing_address"]?["last_name"], o["billing_address"]?["first_name"] }
                    .Concat(o["line_items"].Select(l => l["name"])).Any(t => Records.Contains(t, search)));
        }

        private IEnumerable<JObject> Products(Exchange exchange)
        {
            var search = exchange.Query["search"];
            return data.Items("products")
                .Where(o => search == null || new[] { o["title"], o["sku"] }
                    .Concat((o["variations"] ?? new JArray()).Select(v => v["sku"])).Any(t => Records.Contains(t, search)));
        }

        private static bool Answer(Exchange exchange, string[] path, string single, IEnumerable<JObject> records)
        {
            if (path.Length == 2 && path[1] == "count")
                return exchange.Json(200, new { count = records.Count() });
            if (path.Length == 2)
            {
                // A product's variation is read and changed under its own id, as a product.
                var record = records.Concat(records.SelectMany(o => (o["variations"] ?? new JArray()).OfType<JObject>()))
                    .FirstOrDefault(o => Records.Same(o["id"], path[1]));
                if (record == null)
                    return Error(exchange, 404, "woocommerce_api_invalid_" + single + "_id", "Invalid " + single + " ID");
                if (exchange.Method == "POST" && exchange.Query["_method"] == "PUT")
                    record.Merge(exchange.JsonBody()[single]);
                return exchange.Json(200, new JObject { [single] = record });
            }
            var orderBy = exchange.Query["orderby"] ?? "date";
            var field = orderBy == "date" ? "created_at" : orderBy == "price" ? "regular_price" : orderBy;
            var list = records.SortBy(field, exchange.Query["order"] != "asc")
                .Page(exchange.QueryInt("page", 1), exchange.QueryInt("per_page", 10));
            return exchange.Json(200, new JObject { [single + "s"] = new JArray(list) });
        }

        private static bool Error(Exchange exchange, int status, string code, string message)
        {
            return exchange.Json(status, new { errors = new[] { new { code, message } } });
        }
    }
}
