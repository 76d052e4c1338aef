// Stand-in for Fakturownia's REST API (GET /invoices.json) as FakturowniaApi calls it: the api_token checked,
// invoices of this month or of a date range, a page at a time, with their positions when asked.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public class Fakturownia
    {
        private readonly JToken data;

        public Fakturownia(JToken data)
        {
            this.data = data;
        }

        public bool Handle(Exchange exchange)
        {
            if (data == null || exchange.Path != "/invoices.json")
                return false;
            if (exchange.Query["api_token"] != (string)data["api_token"])
                return exchange.Json(401, new { code = "error", message = "You must be logged in to gain access to the site" });

            string from = null, to = null;
            // Only this_month and more set date bounds; any other period, such as last_month,
            // leaves both bounds empty here, so every invoice is listed, whereas Fakturownia
            // filters by those periods too.
            switch (exchange.Query["period"])
            {
                case "this_month":
                    var today = DateTime.Today;
                    from = new DateTime(today.Year, today.Month, 1).ToString("yyyy-MM-dd");
                    to = new DateTime(today.Year, today.Month, 1).AddMonths(1).AddDays(-1).ToString("yyyy-MM-dd");
                    break;
                case "more":
                    from = exchange.Query["date_from"];
                    to = exchange.Query["date_to"];
                    break;
            }
            var withPositions = exchange.Query["include_positions"] == "true";
            var invoices = data.Items("invoices")
                .Where(o => string.IsNullOrEmpty(from) || string.CompareOrdinal((string)o["issue_date"], from) >= 0)
                .Where(o => string.IsNullOrEmpty(to) || string.CompareOrdinal((string)o["issue_date"], to) <= 0)
                .OrderBy(o => (string)o["issue_date"]).ThenBy(o => (long)o["id"])
                .Page(exchange.QueryInt("page", 1), Math.Min(100, exchange.QueryInt("per_page", 25)))
                .Select(o =>
                {
                    var invoice = (JObject)o.DeepClone();
                    if (!withPositions)
                        invoice.Remove("positions");
                    return invoice;
                });
            return exchange.Json(200, new JArray(invoices));
        }
    }
}
