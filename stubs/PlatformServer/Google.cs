// Stand-in for Google's sign-in (OAuth 2.0 for installed programs) as ProgramEASend's TokenProvider uses it:
// the authorization address sends the browser back to the program's loopback address with a code (or with
// access_denied for an account that does not consent), and the token address trades a code or a refresh token.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public class Google
    {
        private readonly JToken data;
        private readonly HashSet<string> codes = new HashSet<string>();
        private readonly HashSet<string> refreshTokens = new HashSet<string>();

        public Google(JToken data)
        {
            this.data = data;
        }

        public bool Handle(Exchange exchange)
        {
            if (data == null)
                return false;
            if (exchange.Path == "/o/oauth2/v2/auth" && exchange.Method == "GET")
                return Authorize(exchange);
            if (exchange.Path == "/token" && exchange.Method == "POST")
                return Token(exchange);
            return false;
        }

        private bool Authorize(Exchange exchange)
        {
            var redirect = exchange.Query["redirect_uri"] ?? "";
            if (exchange.Query["client_id"] != (string)data["client_id"] || !(redirect.StartsWith("http://127.0.0.1") || redirect.StartsWith("http://localhost")))
                return exchange.Json(400, new { error = "invalid_request", error_description = "Unknown client or redirect address" });
            var account = data.Items("accounts").FirstOrDefault(o => (string)o["email"] == exchange.Query["login_hint"]);
            var state = "&state=" + HttpUtility.UrlEncode(exchange.Query["state"] ?? "");
            var separator = redirect.Contains("?") ? "&" : "?";
            // No consent page is shown here: the account named by login_hint is looked up and the
            // browser is sent straight back, while Google asks the user to sign in and consent.
            if (account == null || !(bool)account["consent"])
                return exchange.Redirect(redirect + separator + "error=access_denied" + state);
            var code = "4/" + Guid.NewGuid().ToString("N");
            codes.Add(code);
            return exchange.Redirect(redirect + separator + "code=" + HttpUtility.UrlEncode(code) + "&scope=" + HttpUtility.UrlEncode(exchange.Query["scope"]) + state);
        }

        private bool Token(Exchange exchange)
        {
            var form = exchange.Form();
            if (form["client_id"] != (string)data["client_id"] || form["client_secret"] != (string)data["client_secret"])
                return exchange.Json(401, new { error = "invalid_client", error_description = "The OAuth client was not found." });
            var byCode = form["grant_type"] == "authorization_code" && codes.Remove(form["code"] ?? "");
            if (!byCode && !(form["grant_type"] == "refresh_token" && refreshTokens.Contains(form["refresh_token"] ?? "")))
                return exchange.Json(400, new { error = "invalid_grant", error_description = "Bad Request" });
            // The scope is fixed to gmail.send whatever was asked, unlike Google, which returns
            // the scopes actually granted.
            var token = new JObject { ["access_token"] = "ya29." + Guid.NewGuid().ToString("N"), ["expires_in"] = 3599, ["scope"] = "https://www.googleapis.com/auth/gmail.send", ["token_type"] = "Bearer" };
            if (byCode)
            {
                token["refresh_token"] = Guid.NewGuid().ToString("N");
                refreshTokens.Add((string)token["refresh_token"]);
            }
            return exchange.Json(200, token);
        }
    }
}
