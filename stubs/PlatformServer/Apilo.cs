// Stand-in for Apilo's REST API as ApiloApi calls it: tokens from an authorization code or a refresh token
// (Basic client id and secret), then with a bearer token: orders, order maps, warehouse products and their update.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public class Apilo
    {
        private readonly JToken data;
        private readonly Dictionary<string, DateTime> accessTokens = new Dictionary<string, DateTime>();
        private readonly HashSet<string> refreshTokens = new HashSet<string>();

        public Apilo(JToken data)
        {
            this.data = data;
        }

        public bool Handle(Exchange exchange)
        {
            var path = exchange.Under("/rest/");
            if (path == null || data == null)
                return false;
            if (exchange.Path == "/rest/auth/token/" && exchange.Method == "POST")
                return Token(exchange);
            DateTime expiry;
            if (!accessTokens.TryGetValue(exchange.BearerToken() ?? "", out expiry) || expiry < DateTime.Now)
                return Error(exchange, 401, "Access token is invalid or expired");

            var resource = string.Join("/", path.Skip(1));
            switch (resource)
            {
                case "orders/status/map":
                    return exchange.Json(200, data["statuses"]);
                case "orders/payment/map":
                    return exchange.Json(200, data["payment_forms"]);
                case "orders/carrier-account/map":
                    return exchange.Json(200, data["carrier_accounts"]);
                case "orders":
                    var orders = data.Items("orders").Where(o => !exchange.Has("orderStatus") || Records.Same(o["status"], exchange.Query["orderStatus"]))
                        .Where(o => !exchange.Has("paymentType") || Records.Same(o["paymentType"], exchange.Query["paymentType"]));
                    return List(exchange, "orders", orders);
                case "warehouse/product":
                    if (exchange.Method == "PATCH")
                        return Update(exchange);
                    var products = data.Items("products");
                    foreach (var field in new[] { "sku", "ean", "status" }.Where(exchange.Has))
                        products = products.Where(o => Records.Same(o[field], exchange.Query[field])).ToList();
                    return List(exchange, "products", products);
            }
            var single = path.Length == 3 && path[1] == "orders" ? data.Items("orders")
                : path.Length == 4 && path[1] == "warehouse" && path[2] == "product" ? data.Items("products") : null;
            var record = single?.FirstOrDefault(o => Records.Same(o["id"], path.Last()));
            return record != null ? exchange.Json(200, record) : Error(exchange, 404, "Resource not found", 404);
        }

        private bool Token(Exchange exchange)
        {
            var client = exchange.BasicCredentials();
            if (client == null || !data["clients"].Any(o => (string)o["client_id"] == client[0] && (string)o["client_secret"] == client[1]))
                return Error(exchange, 401, "Invalid client credentials");
            var request = exchange.JsonBody();
            var grant = (string)request["grantType"];
            var token = (string)request["token"];
            var codes = (JArray)data["auth_codes"];
            if (grant == "authorization_code" && codes.Any(o => (string)o == token))
                codes.Where(o => (string)o == token).ToList().ForEach(o => o.Remove());
            else if (!(grant == "refresh_token" && refreshTokens.Remove(token ?? "")))
                return Error(exchange, 401, "Invalid authorization code or refresh token");

            var access = Guid.NewGuid().ToString("N");
            var refresh = Guid.NewGuid().ToString("N");
            accessTokens[access] = DateTime.Now.AddDays(21);
            refreshTokens.Add(refresh);
            return exchange.Json(201, new
            {
                accessToken = access,
                accessTokenExpireAt = accessTokens[access].ToString("yyyy-MM-ddTHH:mm:sszzz"),
                refreshToken = refresh,
                refreshTokenExpireAt = DateTime.Now.AddMonths(2).ToString("yyyy-MM-ddTHH:mm:sszzz")
            });
        }

        private static bool List(Exchange exchange, string name, IEnumerable<JObject> records)
        {
            var sort = exchange.Query["sort"] ?? "idAsc";
            var descending = sort.EndsWith("Desc");
            var field = sort.Substring(0, sort.Length - (descending ? 4 : sort.EndsWith("Asc") ? 3 : 0));
            var offset = exchange.QueryInt("offset", 0);
            var limit = exchange.QueryInt("limit", 128);
            var all = records.SortBy(field, descending).ToList();
            var page = all.Skip(offset).Take(limit).ToList();
            return exchange.Json(200, new JObject { [name] = new JArray(page), ["totalCount"] = all.Count, ["currentOffset"] = offset, ["pageResultCount"] = page.Count });
        }

        private bool Update(Exchange exchange)
        {
            var changes = 0;
            foreach (JObject update in exchange.JsonBody())
            {
                var product = data.Items("products").FirstOrDefault(o => Records.Same(o["id"], (string)update["id"]));
                if (product == null)
                    continue;
                product.Merge(update);
                changes++;
            }
            return exchange.Json(200, new { changes });
        }

        private static bool Error(Exchange exchange, int status, string description, int code = 401)
        {
            return exchange.Json(status, new { message = status == 401 ? "Unauthorized" : "Not Found", code, description, errors = new object[0] });
        }
    }
}
