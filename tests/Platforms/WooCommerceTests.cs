/*
 * Runs the legacy WooCommerce client against the per-test server, logging in with a consumer key
 * and secret that default to the accepted pair. The tests cover order paging, status and email
 * filters, order products, paged order statuses, products in each view, lookup by Ean, and stock
 * and price updates checked in Server.Store under a Polish culture. The last test checks that a
 * shop's error text becomes the WebException message.
 */
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using WeldeRia.MK.ECommerce.Generic.Model;
using WeldeRia.MK.ECommerce.WooCommerceLegacy;
using Xunit;

namespace Backend.Tests.Platforms
{
    public class WooCommerceTests : StandInTest
    {
        private WooCommerceLegacyApi LoggedIn(string secret = "cs_tajne")
        {
            var api = new WooCommerceLegacyApi { Url = Server.Url };
            Assert.True(api.Login("ck_sklep", secret));
            return api;
        }

        [Fact]
        public void OrdersArePagedCountedAndFilteredByStatusAndSearch()
        {
            var api = LoggedIn();
            // Four orders at three per page give two pages, and page 2 holds only order 101.
            var page = api.GetOrders(new PageQuery(2, 3), new FilterQuery(), 0);
            Assert.Equal(new[] { 4, 2, 2 }, new[] { page.Count, page.Pages, page.Page });
            Assert.Equal("101", page.List.Single().OrderId);

            // Status 2 returns orders 103 and 101 in that order.
            var processing = api.GetOrders(new PageQuery(), new FilterQuery(), 2);
            Assert.Equal(new[] { "103", "101" }, processing.List.Select(o => o.OrderId));
            var order = processing.List[1];
            // This processing order reports TotalPaid equal to Total. The status 1 order checked
            // below reports TotalPaid 0.
            Assert.Equal(new object[] { 2, "7", "jan@kowalski.pl", 242.45m, 242.45m, 18.45m, 3, "Przelew bankowy", "Kurier DPD", "PLN" },
                new object[] { order.OrderStatusId, order.UserId, order.Email, order.Total, order.TotalPaid, order.TotalShipping,
                    order.ProductsCount, order.PaymentForm, order.TransportationMethod, order.Currency });
            Assert.Equal("Kowalski Jan|ul. Długa 5 lok. 2|30-001|Kraków", $"{order.BillingAddress.Name}|{order.BillingAddress.Street}|{order.BillingAddress.Postcode}|{order.BillingAddress.City}");
            Assert.Equal("Wieliczka", order.DeliveryAddress.City);
            Assert.Equal(0m, api.GetOrders(new PageQuery(), new FilterQuery(), 1).List.Single().TotalPaid);

            // The Email filter matches "kowalski" as part of the address, so two orders are
            // returned.
            Assert.Equal(new[] { "104", "101" }, api.GetOrders(new PageQuery(), new FilterQuery("Email", "kowalski"), 0).List.Select(o => o.OrderId));
        }

        [Fact]
        public void OrderProductsHaveGrossUnitPriceAndDerivedRate()
        {
            var products = LoggedIn().GetOrderProducts("101", new PageQuery());
            // Price is the gross unit price, and Tax is a derived rate, which can be 0% as for
            // Torba.
            Assert.Equal(new[] { "Kubek niebieski 61.5 23%", "Książka kucharska 108 8%", "Torba 5 0%" },
                products.List.Select(o => $"{o.Name} {o.Price:0.##} {o.Tax}"));
        }

        [Fact]
        public void OrderStatusesComeFromRepositoryPaged()
        {
            // Nine statuses at four per page give three pages, and page 2 holds the fifth to
            // eighth statuses.
            var statuses = LoggedIn().GetOrderStatuses(new PageQuery(2, 4), new FilterQuery());
            Assert.Equal(new[] { 9, 3 }, new[] { statuses.Count, statuses.Pages });
            Assert.Equal(new[] { "Zrealizowane", "Anulowane", "Zwrócone", "Nieudane" }, statuses.List.Select(o => o.Name));
        }

        [Fact]
        public void ProductsInEachViewAndByEan()
        {
            var api = LoggedIn();
            var sorted = new PageQuery(1, 2);
            // Sorting by name puts Czajnik first. It is inactive, and four products at two per
            // page give two pages.
            sorted.Order.Add(new SortOrder("Name"));
            var products = api.GetProducts("", false, ProductView.ProductsOnly, sorted, new FilterQuery());
            Assert.Equal(new[] { 4, 2 }, new[] { products.Count, products.Pages });
            Assert.Equal(new[] { "Czajnik", "Koszulka" }, products.List.Select(o => o.Name));
            Assert.False(products.List[0].IsActive);

            var withVariants = api.GetProducts("", false, ProductView.ProductsAndVariants, new PageQuery(), new FilterQuery("Name", "Koszulka"));
            // Variant names add attribute=value in square brackets after the product name.
            Assert.Equal(new[] { "Koszulka", "Koszulka [Rozmiar=M]", "Koszulka [Rozmiar=L]" }, withVariants.List.Select(o => o.Name));

            var variants = api.GetProducts("", false, ProductView.VariantsOnly, new PageQuery(), new FilterQuery("ProductId", 204));
            // An unset Price2 reads as 0. Stock prints as a whole number and prices use at most
            // two decimals.
            Assert.Equal(new[] { "204 2041 KOSZ-M 4 61.5 0 True", "204 2042 KOSZ-L 0 64 59.99 False" },
                variants.List.Select(o => $"{o.ProductId} {o.VariantId} {o.Ean} {o.Stock:0} {o.Price:0.##} {o.Price2:0.##} {o.IsActive}"));

            Assert.Equal("Książka kucharska", api.GetProductByEan("", "9788301000001").Name);
        }

        [Fact]
        public void StockAndPriceUpdatesChangeTheShopAndPricesReadOnAPolishSystem()
        {
            var api = LoggedIn();
            // The culture is saved and restored in finally so that pl-PL, which uses a comma as
            // the decimal separator, does not leak into other tests on this thread.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pl-PL");
            try
            {
                Assert.True(api.UpdateProductStock("", "201", "", "0", 7));
                Assert.True(api.UpdateProductPrice("", "201", "", "0", 59.9m, 23));
                var product = api.GetProductByEan("", "5901234123457");
                // The stock and regular price changed, and Price2 stays 55.
                Assert.Equal(new[] { 7m, 59.9m, 55m }, new[] { product.Stock, product.Price, product.Price2 });

                // With a variant id, the update writes to variations[0], leaving the parent's
                // stock_quantity null and its regular_price 61.5.
                Assert.True(api.UpdateProductStock("", "204", "2041", "0", 9));
                Assert.True(api.UpdateProductPrice("", "204", "2041", "0", 65m, 23));
                var shirt = Server.Store["woocommerce"]["products"][2];
                Assert.Equal(new decimal?[] { null, 61.5m, 9m, 65m },
                    new[] { (decimal?)shirt["stock_quantity"], (decimal?)shirt["regular_price"], (decimal?)shirt["variations"][0]["stock_quantity"], (decimal?)shirt["variations"][0]["regular_price"] });
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ShopErrorBecomesTheExceptionMessage()
        {
            var api = LoggedIn("zle");
            Assert.Equal("Consumer Key is invalid", Assert.Throws<WebException>(() => api.GetOrders(new PageQuery(), new FilterQuery(), 0)).Message);
            // An unknown order id also surfaces the shop's own error text.
            Assert.Equal("Invalid order ID", Assert.Throws<WebException>(() => LoggedIn().GetOrderProducts("999", new PageQuery())).Message);
        }
    }
}
