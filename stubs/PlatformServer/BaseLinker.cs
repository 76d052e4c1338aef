// Stand-in for BaseLinker's API (POST /connector.php with the form fields token, method, parameters) as
// BaseLinkerApi calls it. Negative times in the store are seconds before the stand-in started, so that its
// orders and invoices stay "of the last month" whenever it runs.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public class BaseLinker
    {
        private const int OrdersAtOnce = 100, ProductsAPage = 1000, InvoicesAtOnce = 100;
        private static readonly string[] ListFields = { "product_id", "name", "sku", "ean", "quantity", "price_brutto" };

        private readonly JToken data;

        public BaseLinker(JToken data)
        {
            this.data = data;
            if (data == null)
                return;
            var now = DateTimeOffset.Now.ToUnixTimeSeconds();
            foreach (var time in data.Items("orders").Concat(data.Items("invoices")).SelectMany(o => o.Properties())
                .Where(o => o.Name.StartsWith("date_") && o.Value.Type == JTokenType.Integer && (long)o.Value < 0))
                time.Value = now + (long)time.Value;
        }

        public bool Handle(Exchange exchange)
        {
            if (data == null || exchange.Path != "/connector.php" || exchange.Method != "POST")
                return false;
            var form = exchange.Form();
            if (!data["tokens"].Any(o => (string)o == form["token"]))
                return Error(exchange, "ERROR_BAD_TOKEN", "Invalid user token");
            JObject parameters;
            try
            {
                parameters = JObject.Parse(form["parameters"] ?? "{}");
            }
            catch (Exception)
            {
                return Error(exchange, "ERROR_PARAMETERS", "Invalid parameters format");
            }

            try
            {
                return Call(exchange, form["method"], parameters);
            }
            catch (ArgumentException e)
            {
                return Error(exchange, "ERROR_PARAMETERS", e.Message);
            }
        }

        private bool Call(Exchange exchange, string method, JObject parameters)
        {
            switch (method)
            {
                case "getOrderStatusList":
                    return Success(exchange, "statuses", data["statuses"]);
                case "getStoragesList":
                    return Success(exchange, "storages", data["storages"]);
                case "getInventories":
                    return Success(exchange, "inventories", data["inventories"]);
                case "getOrders":
                    var from = (long?)parameters["date_confirmed_from"] ?? 0;
                    return Success(exchange, "orders", new JArray(data.Items("orders")
                        .Where(o => (long)o["date_confirmed"] >= from).OrderBy(o => (long)o["date_confirmed"]).Take(OrdersAtOnce)));
                case "getProductsList":
                    var page = Filter(Products("storage_id", parameters["storage_id"]), parameters)
                        .Page((int?)parameters["page"] ?? 1, ProductsAPage)
                        .Select(o => new JObject(o.Properties().Where(p => ListFields.Contains(p.Name))));
                    return Success(exchange, "products", new JArray(page));
                case "getInventoryProductsList":
                    var listed = Filter(Products("inventory_id", parameters["inventory_id"]), parameters)
                        .Select(o => new JProperty((string)o["product_id"], new JObject(o.Properties().Where(p => ListFields.Contains(p.Name) && p.Name != "product_id"))));
                    return Success(exchange, "products", new JObject(listed));
                case "getProductsData":
                    var wanted = (parameters["products"] ?? new JArray()).Select(o => (string)o).ToList();
                    var found = data.Items("products")
                        .Where(o => Records.Same(o["storage_id"], (string)parameters["storage_id"]) || Records.Same(o["inventory_id"], (string)parameters["storage_id"]))
                        .Where(o => wanted.Contains((string)o["product_id"]));
                    return Success(exchange, "products", new JObject(found.Select(o => new JProperty((string)o["product_id"], o))));
                case "updateProductsPrices":
                    return Update(exchange, parameters, (product, update) => product[product["variant_id"] != null ? "price" : "price_brutto"] = update["price_brutto"],
                        o => (string)o["product_id"], o => (string)o["variant_id"]);
                case "updateProductsQuantity":
                    return Update(exchange, parameters, (product, update) => product["quantity"] = (decimal)update[2], o => (string)o[0], o => (string)o[1]);
                case "getInvoices":
                    var invoices = data.Items("invoices");
                    if (parameters["invoice_id"] != null)
                        return Success(exchange, "invoices", new JArray(invoices.Where(o => Records.Same(o["invoice_id"], (string)parameters["invoice_id"]))));
                    var since = (long?)parameters["date_from"] ?? 0;
                    return Success(exchange, "invoices", new JArray(invoices
                        .Where(o => (long)o["date_add"] >= since).OrderBy(o => (long)o["date_add"]).Take(InvoicesAtOnce)));
            }
            return Error(exchange, "ERROR_UNKNOWN_METHOD", "An unknown method has been used");
        }

        private IEnumerable<JObject> Products(string owner, JToken id)
        {
            if (id == null)
                throw new ArgumentException(owner + " is required");
            return data.Items("products").Where(o => Records.Same(o[owner], (string)id));
        }

        private static IEnumerable<JObject> Filter(IEnumerable<JObject> products, JObject parameters)
        {
            var filters = new Dictionary<string, string> { { "filter_ean", "ean" }, { "filter_sku", "sku" }, { "filter_id", "product_id" } };
            foreach (var filter in filters.Where(o => parameters[o.Key] != null))
                products = products.Where(o => Records.Same(o[filter.Value], (string)parameters[filter.Key])).ToList();
            if (parameters["filter_name"] != null)
                products = products.Where(o => Records.Contains(o["name"], (string)parameters["filter_name"]));
            if ((int?)parameters["filter_available"] == 1)
                products = products.Where(o => (decimal)o["quantity"] > 0);
            return products;
        }

        /// <summary>Changes the products, or a product's variant where the variant id is not 0.</summary>
        private bool Update(Exchange exchange, JObject parameters, Action<JObject, JToken> change, Func<JToken, string> productId, Func<JToken, string> variantId)
        {
            var counter = 0;
            foreach (var update in parameters["products"] ?? new JArray())
            {
                var product = Products("storage_id", parameters["storage_id"]).FirstOrDefault(o => Records.Same(o["product_id"], productId(update)));
                if (product != null && variantId(update) != "0")
                    product = product["variants"].OfType<JObject>().FirstOrDefault(o => Records.Same(o["variant_id"], variantId(update)));
                if (product == null)
                    continue;
                change(product, update);
                counter++;
            }
            return exchange.Json(200, new { status = "SUCCESS", counter, warnings = new object[0] });
        }

        private static bool Success(Exchange exchange, string name, JToken value)
        {
            return exchange.Json(200, new JObject { ["status"] = "SUCCESS", [name] = value });
        }

        private static bool Error(Exchange exchange, string code, string message)
        {
            return exchange.Json(200, new { status = "ERROR", error_code = code, error_message = message });
        }
    }
}
