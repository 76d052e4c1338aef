// Stand-in for FakturaXL's XML API (POST /api/*.php) as FakturaXLApi calls it: the api_token checked,
// departments, documents listed by date and read one by one, and the per-second rate limit (code 2).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public class FakturaXL
    {
        private const int Success = 5, TooManyCalls = 2, NoSuchToken = 3, NoSuchDocument = 4;

        // Seconds between two calls of a method with one token, as the service asks of its clients.
        private static readonly Dictionary<string, double> Limits = new Dictionary<string, double>
        {
            { "dokument_lista_dzialow.php", 1 }, { "lista_dokumentow.php", 5 }, { "dokument_odczytaj.php", 1 }
        };

        private static readonly string[] ListFields =
        {
            "id", "numer_faktury", "typ_faktury", "data_wystawienia", "data_sprzedazy", "wartosc_netto", "wartosc_vat", "wartosc_brutto", "status"
        };

        private readonly JToken data;
        private readonly Dictionary<string, DateTime> lastCalls = new Dictionary<string, DateTime>();

        public FakturaXL(JToken data)
        {
            this.data = data;
        }

        public bool Handle(Exchange exchange)
        {
            var path = exchange.Under("/api/");
            if (path == null || data == null || exchange.Method != "POST" || path.Length != 1 || !Limits.ContainsKey(path[0]))
                return false;
            var request = XElement.Parse(exchange.Body);
            var token = (string)request.Element("api_token");
            if (!data["api_tokens"].Any(o => (string)o == token))
                return Xml(exchange, "dokument", new JObject { ["kod"] = NoSuchToken });

            DateTime last;
            var key = token + " " + path[0];
            if (lastCalls.TryGetValue(key, out last) && (DateTime.Now - last).TotalSeconds < Limits[path[0]] - 0.25)
                return Xml(exchange, "dokument", new JObject { ["kod"] = TooManyCalls });
            lastCalls[key] = DateTime.Now;

            var documents = data.Items("dokumenty");
            switch (path[0])
            {
                case "dokument_lista_dzialow.php":
                    return Xml(exchange, "dokument", new JObject { ["kod"] = Success, ["dzial"] = data["dzialy"] });
                case "lista_dokumentow.php":
                    var from = (string)request.Element("data_od");
                    var to = (string)request.Element("data_do");
                    var listed = documents
                        .Where(o => string.IsNullOrEmpty(from) || string.CompareOrdinal((string)o["data_wystawienia"], from) >= 0)
                        .Where(o => string.IsNullOrEmpty(to) || string.CompareOrdinal((string)o["data_wystawienia"], to) <= 0)
                        .Select(o => new JObject(ListFields.Where(f => o[f] != null).Select(f => new JProperty(f, o[f]))) { ["waluta_str"] = o["waluta"] });
                    return Xml(exchange, "dokumenty", new JObject { ["kod"] = Success, ["dokument"] = new JArray(listed) });
                default:
                    var document = documents.FirstOrDefault(o => Records.Same(o["id"], (string)request.Element("dokument_id")));
                    if (document == null)
                        return Xml(exchange, "dokument", new JObject { ["kod"] = NoSuchDocument });
                    var read = new JObject { ["kod"] = Success };
                    read.Merge(document);
                    return Xml(exchange, "dokument", read);
            }
        }

        private static bool Xml(Exchange exchange, string root, JObject content)
        {
            return exchange.Send(200, "application/xml", JsonConvert.DeserializeXNode(content.ToString(), root).ToString());
        }
    }
}
