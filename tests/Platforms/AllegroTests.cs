/*
 * Checks AllegroApi against Server, with FixedHost.Route sending both the API host and the OAuth
 * host to Server.Url. The token lives in AllegroSecureStorage keyed by Instance, and the tests
 * show that a new storage or API object with the same Instance sees the same token, so objects
 * created later read what earlier ones stored. The constructor and Dispose clear that token so
 * every test starts unauthenticated. A token only works once it has been added to the matching
 * array in Server.Store.
 */
using System;
using System.Linq;
using System.Net;
using Example;
using Newtonsoft.Json.Linq;
using WeldeRia.MK.ECommerce.Allegro;
using WeldeRia.MK.ECommerce.Allegro.Auth;
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Model;
using Xunit;

namespace Backend.Tests.Platforms
{
    public class AllegroTests : StandInTest
    {
        /// <summary>
        /// One fixed Instance lets this test class build fresh AllegroApi and AllegroSecureStorage
        /// objects that all share one stored token.
        /// </summary>
        private const int Instance = 9001;
        private readonly AllegroSecureStorage storage = new AllegroSecureStorage { Instance = Instance };

        public AllegroTests()
        {
            FixedHost.Route("https://api.allegro.pl", Server.Url);
            FixedHost.Route("https://allegro.pl/auth/oauth", Server.Url);
            // Clears any token left in storage for this Instance before the test runs.
            storage.Token = null;
        }

        public override void Dispose()
        {
            storage.Token = null;
            base.Dispose();
        }

        /// <summary>An API whose stored token the stand-in has issued.</summary>
        private AllegroApi Authorized()
        {
            ((JArray)Server.Store["allegro"]["access_tokens"]).Add("wydany-token");
            // The same value was added to Server.Store's access_tokens just above, so the server
            // accepts it.
            storage.Token = new OAuthTokenResponse { AccessToken = "wydany-token" };
            return new AllegroApi(new AllegroResourcesProvider(), storage);
        }

        [Fact]
        public void StoredTokenIsRefreshedAtLoginAndForgetDropsIt()
        {
            ((JArray)Server.Store["allegro"]["refresh_tokens"]).Add("odswiez-1");
            // Stores an access token the server has not issued, together with an issued refresh
            // token; Login must renew it through refresh.
            storage.Token = new OAuthTokenResponse { AccessToken = "wygasly", RefreshToken = "odswiez-1" };
            var api = new AllegroApi(new AllegroResourcesProvider(), storage);
            Assert.True(api.Login("allegro-klient", "allegro-tajne"));

            // Built with only Instance, so it can work only from the token that Login stored.
            var later = new AllegroApi { Instance = Instance };
            // The stored access token has been replaced, so the renewed token was written back to
            // storage.
            Assert.NotEqual("wygasly", new AllegroSecureStorage { Instance = Instance }.Token.AccessToken);
            Assert.Equal(3, later.GetOrders(new PageQuery(), new FilterQuery(), 0).Count);
            // No POST to the device endpoint: the refresh token was enough, and no new device
            // sign-in was started.
            Assert.DoesNotContain(Server.Requests, o => o.StartsWith("POST /auth/oauth/device"));

            later.Forget();
            // Forget clears the stored token, and a new API for the same Instance then fails at
            // once with the no-authentication message.
            Assert.Null(new AllegroSecureStorage { Instance = Instance }.Token);
            Assert.Equal("Brak uwierzytelnienia", Assert.Throws<ECommerceException>(() => new AllegroApi { Instance = Instance }.GetOrders(new PageQuery(), new FilterQuery(), 0)).Message);
        }

        [Fact]
        public void OrdersNewestFirstFilteredByBuyerAndStatusWithMappedAddresses()
        {
            var api = Authorized();
            // Page 1 with page size 2 of 3 orders gives Count 3 and Pages 2, since three orders
            // need two pages.
            var page = api.GetOrders(new PageQuery(1, 2), new FilterQuery(), 0);
            Assert.Equal(new[] { 3, 2 }, new[] { page.Count, page.Pages });
            // List[0] is the newest of the three orders, which the test names third; its delivery
            // city is null.
            var third = page.List[0];
            Assert.Equal(new object[] { "4b2d0a11-7f6a-11e8-ac45-09db60ede9d8", "2026-11-09 09:10", "PayU", 123m, "EUR", 2, "Kowalski Sp. z o.o.", "DE", null },
                new object[] { third.OrderId, third.Date, third.PaymentForm, third.Total, third.Currency, third.OrderStatusId, third.BillingAddress.Company, third.BillingAddress.Country, third.DeliveryAddress.City });
            var second = page.List[1];
            Assert.Equal(new object[] { "gotówka", "Ewa Nowak", "Gdańsk", "Paczkomat GDA01M - Przy sklepie", "Morska 10", 9.99m, 5 },
                new object[] { second.PaymentForm, second.BillingAddress.Name, second.BillingAddress.City, second.DeliveryAddress.Company, second.DeliveryAddress.Street, second.TotalShipping, second.OrderStatusId });

            // The "~" operator with %-wildcards matches the buyer's user id; two orders match, and
            // List[1] is the older one.
            var jan = api.GetOrders(new PageQuery(), new FilterQuery { Filters = { new Filter("UserId", "~", "%jan_k%") } }, 0);
            Assert.Equal(2, jan.Count);
            var first = jan.List[1];
            Assert.Equal(new object[] { "P24", 123m, 143m, 15m, true, "Kowalski Sp. z o.o.", "6761234567", "Polska", "Wieliczka", "600100200", "2026-11-04", "Proszę o szybką wysyłkę", "Allegro Kurier DPD" },
                new object[] { first.PaymentForm, first.Total, first.TotalPaid, first.TotalShipping, first.InvoiceRequired, first.BillingAddress.Company, first.BillingAddress.TaxIdentificationNumber,
                    first.BillingAddress.Country, first.DeliveryAddress.City, first.DeliveryAddress.Phone, first.DeliveryDate, first.Notes, first.TransportationMethod });
            // A status id of 5 in the third argument leaves a single order.
            Assert.Equal("3a1c9f00-7f6a-11e8-ac45-09db60ede9d7", api.GetOrders(new PageQuery(), new FilterQuery(), 5).List.Single().OrderId);
        }

        [Fact]
        public void OrderProductsTakeEanAndVatFromOfferAndAddServices()
        {
            var products = Authorized().GetOrderProducts("29738e61-7f6a-11e8-ac45-09db60ede9d6", new PageQuery());
            // The offer line gets its EAN and 23% VAT from the offer; the service line keeps an
            // empty EAN and tax.
            Assert.Equal(new[] { "Kubek niebieski KUB 5901234123457 61.50 2 23%", "Pakowanie na prezent GIFTWRAP  5.00 1 " },
                products.List.Select(o => $"{o.Name} {o.Code} {o.Ean} {o.Price} {o.Quantity} {o.Tax}"));
        }

        [Fact]
        public void StatusesAndCategoryParametersKeptAfterFirstRead()
        {
            var api = Authorized();
            Assert.Equal(10, api.GetOrderStatuses(new PageQuery(), new FilterQuery()).Count);
            Assert.Equal("Stan", api.GetCategoryParameters("258832").Parameters.First().Name);
            // The same object is returned for repeated reads, and only one request reached the
            // parameters endpoint, so the first answer is kept.
            Assert.Same(api.GetCategoryParameters("258832"), api.GetCategoryParameters("258832"));
            Assert.Single(Server.Requests, o => o.Contains("/categories/258832/parameters"));
            // An unknown category yields null instead of an exception.
            Assert.Null(api.GetCategoryParameters("1"));
        }

        [Fact]
        public void WithoutTokenOrdersNeedLoginAndRefusedTokenIsDropped()
        {
            // Without a stored token the call fails before any request is sent.
            Assert.Equal("Brak uwierzytelnienia", Assert.Throws<ECommerceException>(() => new AllegroApi { Instance = Instance }.GetOrderProducts("x", new PageQuery())).Message);
            storage.Token = new OAuthTokenResponse { AccessToken = "nieznany" };
            var api = new AllegroApi(new AllegroResourcesProvider(), storage);
            // A token the server has not issued makes the request fail with WebException, and the
            // stored token is deleted.
            Assert.Throws<WebException>(() => api.GetOrders(new PageQuery(), new FilterQuery(), 0));
            Assert.Null(new AllegroSecureStorage { Instance = Instance }.Token);
            // With the token gone, the same API object now fails with ECommerceException, like an
            // unauthenticated one.
            Assert.Throws<ECommerceException>(() => api.GetOrders(new PageQuery(), new FilterQuery(), 0));
        }
    }
}
