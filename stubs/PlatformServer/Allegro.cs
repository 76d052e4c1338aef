// Stand-in for Allegro's sign-in (device flow and refresh, /auth/oauth/) and REST API as AllegroApi calls it:
// checkout forms with paging, buyer and status filters, offers and category parameters, with the bearer token checked.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public class Allegro
    {
        private readonly JToken data;
        private readonly Dictionary<string, int> pendingDevices = new Dictionary<string, int>();

        public Allegro(JToken data)
        {
            this.data = data;
        }

        public bool Handle(Exchange exchange)
        {
            if (data == null)
                return false;
            var auth = exchange.Under("/auth/oauth/");
            if (auth != null && exchange.Method == "POST")
                return Auth(exchange, auth.FirstOrDefault());
            var path = exchange.Path.StartsWith("/order/") || exchange.Path.StartsWith("/sale/") ? exchange.Path.Split('/').Skip(1).ToArray() : null;
            if (path == null)
                return false;
            if (!((JArray)data["access_tokens"]).Any(o => (string)o == exchange.BearerToken()))
                return exchange.Json(401, new { error = "invalid_token", error_description = "Invalid access token" });

            JObject record = null;
            if (path.Length == 2 && path[1] == "checkout-forms")
                return CheckoutForms(exchange);
            if (path.Length == 3 && path[1] == "checkout-forms")
                record = data.Items("checkout_forms").FirstOrDefault(o => (string)o["id"] == path[2]);
            else if (path.Length == 3 && path[1] == "product-offers")
                record = data.Items("offers").FirstOrDefault(o => (string)o["id"] == path[2]);
            else if (path.Length == 4 && path[1] == "categories" && path[3] == "parameters")
                record = (JObject)data["category_parameters"][path[2]];
            return record != null ? exchange.Json(200, record)
                : exchange.Json(404, new { errors = new[] { new { code = "NotFoundException", message = "Resource not found" } } });
        }

        private bool CheckoutForms(Exchange exchange)
        {
            var forms = data.Items("checkout_forms")
                .Where(o => !exchange.Has("buyer.login") || (string)o["buyer"]["login"] == exchange.Query["buyer.login"])
                .Where(o => !exchange.Has("fulfillment.status") || (string)o["fulfillment"]["status"] == exchange.Query["fulfillment.status"])
                .OrderByDescending(o => o["lineItems"].Max(l => (string)l["boughtAt"]), StringComparer.Ordinal)
                .ToList();
            if (exchange.Query["sort"] == "lineItems.boughtAt")
                forms.Reverse();
            var page = forms.Skip(exchange.QueryInt("offset", 0)).Take(exchange.QueryInt("limit", 100)).ToList();
            return exchange.Json(200, new JObject { ["checkoutForms"] = new JArray(page), ["count"] = page.Count, ["totalCount"] = forms.Count });
        }

        private bool Auth(Exchange exchange, string endpoint)
        {
            var client = exchange.BasicCredentials();
            if (client == null || client[0] != (string)data["client_id"] || client[1] != (string)data["client_secret"])
                return exchange.Json(401, new { error = "invalid_client", error_description = "Bad client credentials" });
            if (endpoint == "device")
            {
                var deviceCode = Guid.NewGuid().ToString("N");
                var userCode = deviceCode.Substring(0, 8);
                pendingDevices[deviceCode] = 1;
                return exchange.Json(200, new
                {
                    device_code = deviceCode,
                    user_code = userCode,
                    verification_uri = "http://127.0.0.1/skojarz-aplikacje",
                    verification_uri_complete = "http://127.0.0.1/skojarz-aplikacje?code=" + userCode,
                    expires_in = 3600,
                    interval = (int)data["interval"]
                });
            }
            switch (exchange.Query["grant_type"])
            {
                case "urn:ietf:params:oauth:grant-type:device_code":
                    int pending;
                    var device = exchange.Query["device_code"] ?? "";
                    if (!pendingDevices.TryGetValue(device, out pending))
                        return exchange.Json(400, new { error = "invalid_grant", error_description = "Unknown device code" });
                    if (pending > 0)
                    {
                        pendingDevices[device] = pending - 1;
                        return exchange.Json(400, new { error = "authorization_pending", error_description = "Waiting for the user" });
                    }
                    pendingDevices.Remove(device);
                    return Token(exchange);
                case "refresh_token":
                    var known = ((JArray)data["refresh_tokens"]).FirstOrDefault(o => (string)o == exchange.Query["refresh_token"]);
                    if (known == null)
                        return exchange.Json(400, new { error = "invalid_grant", error_description = "Invalid refresh token" });
                    known.Remove();
                    return Token(exchange);
            }
            return exchange.Json(400, new { error = "unsupported_grant_type", error_description = "Unsupported grant type" });
        }

        private bool Token(Exchange exchange)
        {
            var access = Guid.NewGuid().ToString("N");
            var refresh = Guid.NewGuid().ToString("N");
            ((JArray)data["access_tokens"]).Add(access);
            ((JArray)data["refresh_tokens"]).Add(refresh);
            return exchange.Json(200, new { access_token = access, token_type = "bearer", refresh_token = refresh, expires_in = 43199, scope = "allegro:api:orders:read allegro:api:sale:offers:read" });
        }
    }
}
