/*
 * Runs the Shopify client against the per-test server, using one client field that Dispose
 * releases before the base class stops the server. The tests cover cursor-based order paging,
 * status filters, order products, order statuses, empty storages, products in each view, lookups
 * by handle and barcode, and the error raised on a refused request.
 */
using System.Linq;
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Model;
using WeldeRia.MK.ECommerce.Shopify;
using Xunit;

namespace Backend.Tests.Platforms
{
    public class ShopifyTests : StandInTest
    {
        /// <summary>
        /// xUnit creates a fresh class instance per test, so every test gets its own client.
        /// </summary>
        private readonly ShopifyApi api = new ShopifyApi();

        private ShopifyApi LoggedIn(string token = "shpat_sklep")
        {
            api.Url = Server.Url;
            Assert.True(api.Login("sklep", token));
            return api;
        }

        public override void Dispose()
        {
            // The client is disposed first, while the server it talks to is still running.
            api.Dispose();
            base.Dispose();
        }

        [Fact]
        public void OrdersArePagedThroughCursorsAndFilteredByStatus()
        {
            LoggedIn();
            // Status 1 has three orders. With two orders per page that gives two pages.
            var first = api.GetOrders(new PageQuery(1, 2), new FilterQuery(), 1);
            Assert.Equal(new[] { 3, 2 }, new[] { first.Count, first.Pages });
            Assert.Equal(new[] { "5001", "5002" }, first.List.Select(o => o.OrderId));
            var second = api.GetOrders(new PageQuery(2, 2), new FilterQuery(), 1);
            Assert.Equal("5005", second.List.Single().OrderId);
            // Returning to page 1 after page 2 yields the same orders again, so pages can be
            // revisited in any order.
            Assert.Equal(new[] { "5001", "5002" }, api.GetOrders(new PageQuery(1, 2), new FilterQuery(), 1).List.Select(o => o.OrderId));

            // Status 0 returns all five orders, while status 3 matches only 5004.
            Assert.Equal(5, api.GetOrders(new PageQuery(), new FilterQuery(), 0).Count);
            Assert.Equal("5004", api.GetOrders(new PageQuery(), new FilterQuery(), 3).List.Single().OrderId);
            var order = first.List[0];
            Assert.Equal(new object[] { "701", 115m, 115m, 15m, 1, "Przelewy24", "Kurier InPost", "Jan Kowalski", "Wieliczka", 1 },
                new object[] { order.UserId, order.Total, order.TotalPaid, order.TotalShipping, order.ProductsCount, order.PaymentForm,
                    order.TransportationMethod, order.BillingAddress.Name, order.DeliveryAddress.City, order.OrderStatusId });
        }

        [Fact]
        public void OrderProductsTakeHandleAndBarcode()
        {
            var item = LoggedIn().GetOrderProducts("5003", new PageQuery()).List.Single();
            // Name joins the product and variant titles, and Code comes from the product handle.
            Assert.Equal("Kubek - Czerwony kubek 5901234123464 61.50 23% 11.50", $"{item.Name} {item.Code} {item.Ean} {item.Price} {item.Tax} {item.TaxValue}");
        }

        [Fact]
        public void OrderStatusesAndEmptyStorages()
        {
            LoggedIn();
            // Four statuses are listed, and the storage list is empty.
            Assert.Equal(new[] { "Dowolne", "Otwarte", "Zamknięte", "Anulowane" }, api.GetOrderStatuses(new PageQuery(), new FilterQuery()).List.Select(o => o.Name));
            Assert.Empty(api.GetStorages(new PageQuery(), new FilterQuery()).List);
        }

        [Fact]
        public void ProductsInEachViewAndById()
        {
            LoggedIn();
            var products = api.GetProducts("", false, ProductView.ProductsOnly, new PageQuery(), new FilterQuery());
            // The Kubek main product shows stock 13, the sum of its variants' 10 and 3, and
            // VariantCount 2.
            Assert.Equal(new[] { "6001 Kubek 13 0 2 True", "6002 Książka 4 54.00 1 False" },
                products.List.Select(o => $"{o.ProductId} {o.Name} {o.Stock} {o.Price} {o.VariantCount} {o.IsActive}"));

            var variants = api.GetProducts("", false, ProductView.VariantsOnly, new PageQuery(), new FilterQuery());
            // Variant names append the option name and value in square brackets.
            Assert.Equal(new[] { "Kubek [Kolor: Niebieski] 5901234123457 10", "Kubek [Kolor: Czerwony] 5901234123464 3", "Książka [Title: Default Title] 9788301000001 4" },
                variants.List.Select(o => $"{o.Name} {o.Ean} {o.Stock}"));

            var byId = api.GetProducts("", false, ProductView.ProductsAndVariants, new PageQuery(), new FilterQuery("ProductId", 6001));
            // Filtering by ProductId 6001 returns the product followed by its variants, whose
            // ProductId holds the variant ids 7001 and 7002.
            Assert.Equal(new[] { "6001", "7001", "7002" }, byId.List.Select(o => o.ProductId));
        }

        [Fact]
        public void ProductByHandleAndByBarcode()
        {
            LoggedIn();
            Assert.Equal("Książka", api.GetProductByCode("", "ksiazka").Name);
            var variant = api.GetProductByEan("", "5901234123464");
            Assert.Equal("7002 Kubek [Kolor: Czerwony] 61.50", $"{variant.ProductId} {variant.Name} {variant.Price}");
            // An unknown barcode yields null instead of throwing.
            Assert.Null(api.GetProductByEan("", "000"));
        }

        [Fact]
        public void RefusedRequestNamesQueryAndStatus()
        {
            LoggedIn("zly");
            // The message joins the request path and query, the status name and the numeric code.
            Assert.Equal("orders/count.json?status=any -> Unauthorized #401",
                Assert.Throws<ECommerceException>(() => api.GetOrders(new PageQuery(), new FilterQuery(), 0)).Message);
        }
    }
}
