/*
 * Checks BaseLinkerApi against Server: FixedHost.Route sends the API host to Server.Url, and each
 * test instance logs in with a token the server accepts. The API keeps orders, order products and
 * invoices it has fetched and serves later calls from them; an error answer drops that data, as
 * the last test shows. Products are read per storage or inventory in three views: products only,
 * products with variants, or variants only. One test changes the Product.Code app setting for a
 * single call to switch how codes are looked up.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Reflection;
using Example;
using Newtonsoft.Json.Linq;
using WeldeRia.MK.ECommerce.BaseLinker;
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Model;
using Xunit;

namespace Backend.Tests.Platforms
{
    public class BaseLinkerTests : StandInTest
    {
        private readonly BaseLinkerApi api = new BaseLinkerApi();

        public BaseLinkerTests()
        {
            FixedHost.Route("https://api.baselinker.com/", Server.Url);
            // Login checks the token with the server, so a token the server does not know would
            // fail this assertion before any test runs.
            Assert.True(api.Login("bl-token-1", ""));
        }

        /// <summary>
        /// One line per product: ids as product:variant, stock and price with at most two decimals,
        /// then IsVariant.
        /// </summary>
        private static string Describe(IProduct o) => $"{o.ProductId}:{o.VariantId} {o.Name} {o.Code} {o.Stock:0.##} {o.Price:0.##} {o.IsVariant}";

        /// <summary>The host's setting Product.Code, for the length of one call.</summary>
        private static T WithProductCode<T>(string value, Func<T> call)
        {
            // AppSettings is read-only at run time; clearing the non-public IsReadOnly flag
            // through reflection lets the test add a key.
            var settings = ConfigurationManager.AppSettings;
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false);
            settings["Product.Code"] = value;
            try
            {
                return call();
            }
            finally
            {
                // Removing the key in finally means no later call sees the setting, even if the
                // call throws.
                settings.Remove("Product.Code");
            }
        }

        [Fact]
        public void LoginChecksTheToken()
        {
            Assert.False(new BaseLinkerApi().Login("zly", ""));
        }

        [Fact]
        public void OrdersOfLastMonthAreFetchedInHundredsKeptAndFiltered()
        {
            var orders = (JArray)Server.Store["baselinker"]["orders"];
            var start = DateTimeOffset.Now.AddDays(-3).ToUnixTimeSeconds();
            // 150 orders added within the last three days, one second apart, all with status 2 and
            // no products.
            for (var i = 0; i < 150; i++)
                orders.Add(new JObject { ["order_id"] = "9" + i, ["order_status_id"] = 2, ["date_add"] = start + i, ["date_confirmed"] = start + i, ["products"] = new JArray() });

            // 153 orders: the 150 added plus the 3 already in the store.
            Assert.Equal(153, api.GetOrders(new PageQuery(), new FilterQuery(), 0).Count);
            // Subtracting the POST sent by the constructor's Login leaves two requests, so 153
            // orders were fetched in two batches, 100 and 53.
            Assert.Equal(2, Server.Requests.Count(o => o.StartsWith("POST")) - 1);
            // Status 1 picks two of the kept orders in date order.
            var newOnes = api.GetOrders(new PageQuery(), new FilterQuery(), 1);
            Assert.Equal(new[] { "7002", "7004" }, newOnes.List.Select(o => o.OrderId));
            var order = newOnes.List[0];
            Assert.Equal(new object[] { 138m, 138m, 15m, "Kowalski Sp. z o.o.", true, 1 },
                new object[] { order.TotalPaid, order.Total, order.TotalShipping, order.BillingAddress.Company, order.InvoiceRequired, order.ProductsCount });
            // Products of one order: the variant line keeps the variant name and SKU, and each
            // line has its own tax rate with the tax amount to two decimals.
            Assert.Equal(new[] { "Koszulka M KOSZ-M 23% 11.50", "Książka KS 8% 4.00" },
                api.GetOrderProducts("7003", new PageQuery()).List.Select(o => $"{o.Name} {o.Code} {o.Tax} {o.TaxValue:0.00}"));
        }

        [Fact]
        public void StatusesAndStorages()
        {
            Assert.Equal(new[] { "Nowe", "Wysłane" }, api.GetOrderStatuses(new PageQuery(), new FilterQuery()).List.Select(o => o.Name));
            Assert.Equal(new[] { "bl_1", "bl_2" }, api.GetStorages(new PageQuery(), new FilterQuery()).List.Select(o => o.StorageId));
        }

        [Fact]
        public void StorageProductsInEachViewFilteredAndCached()
        {
            // Products only: each row has VariantId 0, and the product with variants shows stock
            // 0.
            Assert.Equal(new[] { "1001:0 Kubek KUB 12 61.5 False", "1002:0 Koszulka KOSZ 0 61.5 False" },
                api.GetProducts("bl_1", false, ProductView.ProductsOnly, new PageQuery(), new FilterQuery()).List.Select(Describe));
            // Products and variants: each parent row is followed by its variants.
            Assert.Equal(new[] { "1001:0", "1002:0", "1002:2001", "1002:2002" },
                api.GetProducts("bl_1", false, ProductView.ProductsAndVariants, new PageQuery(), new FilterQuery()).List.Select(o => o.ProductId + ":" + o.VariantId));
            Assert.Equal(new[] { "1002:2001 Koszulka [M] KOSZ-M 4 61.5 True", "1002:2002 Koszulka [L] KOSZ-L 2 64 True" },
                api.GetProducts("bl_1", false, ProductView.VariantsOnly, new PageQuery(), new FilterQuery()).List.Select(Describe));

            // "koszul" finds "Koszulka", so the name filter ignores case.
            Assert.Equal("Koszulka", api.GetProducts("bl_1", false, ProductView.ProductsOnly, new PageQuery(), new FilterQuery("Name", "koszul")).List.Single().Name);
            Assert.Equal("Kubek", api.GetProducts("bl_1", false, ProductView.ProductsOnly, new PageQuery(), new FilterQuery("Sku", "KUB")).List.Single().Name);
            // The active flag leaves only the product with stock.
            Assert.Equal("Kubek", api.GetProducts("bl_1", true, ProductView.ProductsOnly, new PageQuery(), new FilterQuery()).List.Single().Name);
            // The EAN filter reaches a variant row, so in this view variants are searched as well.
            Assert.Equal("KOSZ-L", api.GetProducts("bl_1", false, ProductView.ProductsAndVariants, new PageQuery(), new FilterQuery("Ean", "5900000000028")).List.Single().Code);

            var calls = Server.Requests.Count;
            // Two identical calls with the trailing true make exactly two requests, one each, so
            // these calls are not served from kept data.
            api.GetProducts("bl_1", false, ProductView.ProductsOnly, new PageQuery(), new FilterQuery("ProductId", "1002"), true);
            api.GetProducts("bl_1", false, ProductView.ProductsOnly, new PageQuery(), new FilterQuery("ProductId", "1002"), true);
            Assert.Equal(calls + 2, Server.Requests.Count);

            // An error answer is not kept: once the token is accepted again, the same call succeeds.
            var tokens = (JArray)Server.Store["baselinker"]["tokens"];
            // With the token list empty the server refuses every token, and the call throws.
            tokens.Clear();
            Assert.Throws<ECommerceException>(() => api.GetProducts("bl_2", false, ProductView.ProductsOnly, new PageQuery(), new FilterQuery(), true));
            tokens.Add("bl-token-1");
            Assert.Equal("Czajnik", api.GetProducts("bl_2", false, ProductView.ProductsOnly, new PageQuery(), new FilterQuery(), true).List.Single().Name);
        }

        [Fact]
        public void ProductByCodeAcrossStoragesAndByEan()
        {
            Assert.Equal("Czajnik", api.GetProductByCode("", "1003").Name);
            // With Product.Code set to Sku the code is looked up among variant SKUs and finds the
            // variant; without the setting "1003" is taken as a product id.
            Assert.Equal("1002:2002", WithProductCode("Sku", () => api.GetProductByCode("", "KOSZ-L")) is IProduct p ? p.ProductId + ":" + p.VariantId : null);
            Assert.Equal("Czajnik", api.GetProductByEan("", "5900000000035").Name);
            // Limited to storage bl_1, the EAN of a product from another storage is not found.
            Assert.Null(api.GetProductByEan("bl_1", "5900000000035"));
        }

        [Fact]
        public void InventoryProductsInEachView()
        {
            Assert.Equal(new[] { "1001:0 Kubek KUB 12 61.5 False", "1002:0 Koszulka KOSZ 0 61.5 False" },
                api.GetInventoryProductsList("10", false, ProductView.ProductsOnly, new PageQuery(), new FilterQuery()).List.Select(Describe));
            // Four rows in this inventory: two products and two variants.
            Assert.Equal(4, api.GetInventoryProductsList("10", false, ProductView.ProductsAndVariants, new PageQuery(), new FilterQuery()).List.Length);
            Assert.Equal(new[] { "KOSZ-M", "KOSZ-L" }, api.GetInventoryProductsList("10", false, ProductView.VariantsOnly, new PageQuery(), new FilterQuery("Sku", "KOSZ")).List.Select(o => o.Code));
        }

        [Fact]
        public void PriceAndStockUpdatesChangeTheStore()
        {
            Assert.True(api.UpdateProductPrice("bl_1", "1001", "0", "0", 59.9m, 23));
            Assert.True(api.UpdateProductStock("bl_1", "1001", "0", "0", 7));
            // Storage bl_2 has no product 1001, so the update returns false.
            Assert.False(api.UpdateProductStock("bl_2", "1001", "0", "0", 7));
            Assert.Equal("1001:0 Kubek KUB 7 59.9 False", Describe(api.GetProducts("bl_1", false, ProductView.ProductsOnly, new PageQuery(), new FilterQuery("ProductId", "1001")).List.Single()));

            // A variant id updates only that variant; the parent and the other variant keep their
            // values.
            Assert.True(api.UpdateProductPrice("bl_1", "1002", "2002", "0", 66m, 23));
            Assert.True(api.UpdateProductStock("bl_1", "1002", "2002", "0", 5));
            Assert.Equal(new[] { "1002:0 Koszulka KOSZ 0 61.5 False", "1002:2001 Koszulka [M] KOSZ-M 4 61.5 True", "1002:2002 Koszulka [L] KOSZ-L 5 66 True" },
                api.GetProducts("bl_1", false, ProductView.ProductsAndVariants, new PageQuery(), new FilterQuery("ProductId", "1002")).List.Select(Describe));
        }

        [Fact]
        public void InvoicesOfThreeMonthsWithCorrectionsRecomputed()
        {
            var invoices = api.GetInvoices(new PageQuery(), new FilterQuery());
            // The correction carries a negative total and is marked IsCorrection.
            Assert.Equal(new[] { "FV/1/2026 177 False", "FK/1/2026 -61.5 True" }, invoices.List.Select(o => $"{o.Number} {o.Total:0.##} {o.IsCorrection}"));
            // The correction's tax lines hold the change per rate, so a rate with no change shows
            // zero net and zero tax.
            Assert.Equal(new[] { "23:-50.00/-11.50", "8:0.00/0.00" }, invoices.List[1].TaxSummaryLines.Select(o => $"{o.Rate}:{o.Net:0.00}/{o.Tax:0.00}"));
            Assert.Equal("6761234567-20261120-AB12CD34EF56-01", invoices.List[0].GovernmentNumber);
            // An invoice_id filter returns one invoice by id, including one outside the default
            // list.
            Assert.Equal("FV/9/2025", api.GetInvoices(new PageQuery(), new FilterQuery("invoice_id", 250)).List.Single().Number);
            // A second call gives an equal list.
            Assert.Equal(invoices.List, api.GetInvoices(new PageQuery(), new FilterQuery()).List);
        }

        [Fact]
        public void ErrorAnswerThrowsWithCodeAndDropsKeptData()
        {
            // These three calls first fill the API's kept orders, invoices and order products.
            api.GetOrders(new PageQuery(), new FilterQuery(), 0);
            api.GetInvoices(new PageQuery(), new FilterQuery());
            Assert.NotEmpty(api.GetOrderProducts("7003", new PageQuery()).List);

            // Login with a refused token returns false, and later calls use that token.
            Assert.False(api.Login("zly", ""));
            // The orders call throws with only the error code as message.
            Assert.Equal("ERROR_BAD_TOKEN", Assert.Throws<ECommerceException>(() => api.GetOrders(new PageQuery(), new FilterQuery(), 0)).Message);
            // The kept order products were dropped by the error answer, so the same order now has
            // an empty list instead of the earlier products.
            Assert.Empty(api.GetOrderProducts("7003", new PageQuery()).List);
            // The invoices call adds the server's message after the code.
            Assert.Equal("ERROR_BAD_TOKEN: Invalid user token", Assert.Throws<ECommerceException>(() => api.GetInvoices(new PageQuery(), new FilterQuery())).Message);
        }
    }
}
