/*
 * Runs the Shoper client against the per-test server from the base class, logging in through
 * LoggedIn before each check. The tests cover orders, order products, statuses, payments,
 * shippings, products in each view, single-product lookups, and stock and price updates.
 * Server.Requests records every request the client sends, so tests can assert which calls went out
 * as well as what came back. Server.Store exposes the server's data, so a test can read back the
 * field an update wrote.
 */
using System;
using System.Linq;
using WeldeRia.MK.ECommerce.Generic.Model;
using WeldeRia.MK.ECommerce.Shoper;
using Xunit;

namespace Backend.Tests.Platforms
{
    public class ShoperTests : StandInTest
    {
        /// <summary>
        /// Login success is asserted here so that a later failure points at the call under test
        /// rather than at authentication.
        /// </summary>
        private ShoperApi LoggedIn()
        {
            var api = new ShoperApi { Url = Server.Url };
            Assert.True(api.Login("api", "tajne"));
            return api;
        }

        /// <summary>
        /// Stock is printed as a whole number and prices with two decimals, so one string
        /// comparison checks ids, texts, amounts and flags together. An empty Ean leaves two
        /// spaces, as in the Koszulka row.
        /// </summary>
        private static string Describe(IProduct o) => $"{o.ProductId}/{o.StockId} {o.Name} {o.Code} {o.Ean} {o.Stock:0} {o.Price:0.00} {o.Price2:0.00} {o.IsVariant} {o.IsActive}";

        [Fact]
        public void LoginRefusesWrongPasswordAndNeedsLoginPasswordAndUrl()
        {
            // A wrong password returns false instead of throwing. An empty login or a null
            // password throws ArgumentNullException, and a missing Url throws
            // InvalidOperationException.
            Assert.False(new ShoperApi { Url = Server.Url }.Login("api", "zle"));
            Assert.Throws<ArgumentNullException>(() => new ShoperApi { Url = Server.Url }.Login("", "tajne"));
            Assert.Throws<ArgumentNullException>(() => new ShoperApi { Url = Server.Url }.Login("api", null));
            Assert.Throws<InvalidOperationException>(() => new ShoperApi().Login("api", "tajne"));
        }

        [Fact]
        public void OrdersByStatusWithNamesLookedUpOnce()
        {
            var api = LoggedIn();
            // Page 1 with one order per page, newest first. Status 1 matches two orders, which
            // gives Count 2 and Pages 2, and order 3 comes first.
            var sorted = new PageQuery(1, 1);
            sorted.Order.Add(new SortOrder("Date", SortDirection.Descending));
            var page = api.GetOrders(sorted, new FilterQuery(), 1);
            Assert.Equal(new[] { 2, 2, 1 }, new[] { page.Count, page.Pages, page.Page });
            var order = page.List.Single();
            Assert.Equal("3 Przelewy24 Odbiór osobisty EUR", $"{order.OrderId} {order.PaymentForm} {order.TransportationMethod} {order.Currency}");

            var first = api.GetOrders(new PageQuery(), new FilterQuery(), 1).List[0];
            Assert.Equal(new object[] { "Przelewy24", "Kurier DPD", "PLN", "Kowalski Jan", "Wieliczka", true, 138m },
                new object[] { first.PaymentForm, first.TransportationMethod, first.Currency, first.BillingAddress.Name, first.DeliveryAddress.City, first.InvoiceRequired, first.Total });
            // Payment 1's record is requested only once across both GetOrders calls, even though
            // both calls return orders paid that way.
            Assert.Single(Server.Requests, o => o.StartsWith("GET /webapi/rest/payments/1"));

            // A status with no orders still reports one page, with Count 0 and an empty list.
            var none = api.GetOrders(new PageQuery(), new FilterQuery(), 4);
            Assert.Equal(new[] { 0, 1 }, new[] { none.Count, none.Pages });
            Assert.Empty(none.List);
        }

        [Fact]
        public void OrderProductsCarryTheProductEan()
        {
            var products = LoggedIn().GetOrderProducts("1", new PageQuery());
            // The order line takes its Ean from the product record, and Tax is shown as a
            // percentage.
            Assert.Equal("Kubek KUB 5901234123457 23% 23.00", products.List.Select(o => $"{o.Name} {o.Code} {o.Ean} {o.Tax} {o.TaxValue}").Single());
        }

        [Fact]
        public void StatusesPaymentsAndShippings()
        {
            var api = LoggedIn();
            Assert.Equal(new[] { "W realizacji", "Nowe", "Zrealizowane" }, api.GetOrderStatuses(new PageQuery(), new FilterQuery()).List.Select(o => o.Name));
            Assert.Equal(new[] { "Przelewy24", "Płatność przy odbiorze" }, api.GetPayments(new PageQuery(), new FilterQuery()).List.Select(o => o.LocaleName));
            Assert.Equal(new[] { "Kurier DPD", "Odbiór osobisty" }, api.GetShippings(new PageQuery(), new FilterQuery()).List.Select(o => o.LocaleName));
        }

        [Fact]
        public void ProductsInEachViewWithNamedVariants()
        {
            var api = LoggedIn();
            // ProductsOnly gives main products with their main stock ids 101 and 102, and an empty
            // Ean for the shirt.
            Assert.Equal(new[] { "1/101 Kubek KUB 5901234123457 12 61.50 50.00 False True", "2/102 Koszulka KOSZ  0 61.50 45.00 False True" },
                api.GetProducts("", true, ProductView.ProductsOnly, new PageQuery(), new FilterQuery()).List.Select(Describe));
            // A variant name is the product name followed by its options in parentheses. Inactive
            // variants are still listed.
            Assert.Equal(new[] { "2/103 Koszulka (Rozmiar: M) KOSZ-M 5900000000011 4 61.50 45.00 True True", "2/104 Koszulka (Rozmiar: L, Kolor: Czerwony) KOSZ-L 5900000000028 2 64.00 45.00 True False" },
                api.GetProducts("", false, ProductView.VariantsOnly, new PageQuery(), new FilterQuery()).List.Select(Describe));
            // Each product is followed by its variants, so product 2 appears three times and
            // product 3 appears once.
            Assert.Equal(new[] { "1", "2", "2", "2", "3" },
                api.GetProducts("", false, ProductView.ProductsAndVariants, new PageQuery(), new FilterQuery()).List.Select(o => o.ProductId));
        }

        [Fact]
        public void ProductByCodeEanAndId()
        {
            var api = LoggedIn();
            var byCode = api.GetProductByCode("", "KOSZ");
            Assert.Equal("2/102 Koszulka", $"{byCode.ProductId}/{byCode.StockId} {byCode.Name}");
            Assert.Equal("Kubek", api.GetProductByEan("", "5901234123457").Name);
            Assert.Equal("Czajnik", api.GetProductByProductId("3").Name);
        }

        [Fact]
        public void UpdatesChangeTheStoreAndUnchangedValuesSendNothing()
        {
            var api = LoggedIn();
            // Stock id "0" targets the product's main stock, which is 101 for product 1.
            Assert.True(api.UpdateProductStock("", "1", "", "0", 9));
            Assert.True(api.UpdateProductPrice("", "1", "", "0", 59.90m, 23));
            Assert.True(api.UpdateProductPrice2("", "2", "", "103", 40m, 23));
            Assert.True(api.UpdateProductStock("", "2", "", "103", 4));

            Assert.Equal("1/101 Kubek KUB 5901234123457 9 59.90 50.00 False True", Describe(api.GetProductByProductId("1")));
            // Four updates produce three PUTs, because setting variant 103's stock to its current
            // value 4 sends nothing.
            Assert.Equal(new[] { "PUT /webapi/rest/product-stocks/101", "PUT /webapi/rest/product-stocks/101", "PUT /webapi/rest/product-stocks/103" },
                Server.Requests.Where(o => o.StartsWith("PUT")));
            // Price2 is written to price_wholesale on stock 103, the third entry in the store.
            Assert.Equal(40m, (decimal)Server.Store["shoper"]["product-stocks"][2]["price_wholesale"]);
        }
    }
}
