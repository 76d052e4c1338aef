/*
 * Checks ApiloApi against Server, including its login, which shows a modal ApiloLoginForm that
 * asks for an authorization code. Answer plays the user: a background thread waits for that form
 * and fills in the code or presses Cancel on the form's own UI thread. The token is kept in the
 * Windows credential store under ApiloApi.TARGET_NAME, and that entry is deleted before and after
 * each test, so every test starts with no token. The tests then read, rewrite or corrupt the
 * stored token to drive reuse, refresh and failure.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using WeldeRia.MK.ECommerce.Apilo;
using WeldeRia.MK.ECommerce.Apilo.Model;
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Model;
using Xunit;
using SortOrder = WeldeRia.MK.ECommerce.Generic.Model.SortOrder;

namespace Backend.Tests.Platforms
{
    public class ApiloTests : StandInTest
    {
        /// <summary>
        /// Built from the same client credentials the tests log in with; used to read, write and
        /// delete the stored token directly.
        /// </summary>
        private readonly WindowsCredentials credentials = new WindowsCredentials("apilo-klient:apilo-tajne");

        public ApiloTests()
        {
            credentials.Delete(ApiloApi.TARGET_NAME);
        }

        public override void Dispose()
        {
            credentials.Delete(ApiloApi.TARGET_NAME);
            base.Dispose();
        }

        /// <summary>The user's answer to the dialog that asks for the code (the code, or Cancel when null), until disposed.</summary>
        private static IDisposable Answer(string code)
        {
            // Answer handles only the first matching dialog; after clicking, the thread returns,
            // and disposing just stops a thread that is still waiting.
            var answer = new Answering();
            new Thread(() =>
            {
                // Polls every 50 ms until a form is found or the returned object is disposed; Done
                // is volatile so the thread sees the write from Dispose.
                while (!answer.Done)
                {
                    // Takes the last visible modal login form with a window handle, since Invoke
                    // needs a created handle.
                    var form = Application.OpenForms.OfType<ApiloLoginForm>().LastOrDefault(o => o.IsHandleCreated && o.Visible && o.Modal);
                    if (form == null)
                    {
                        Thread.Sleep(50);
                        continue;
                    }
                    // Invoke runs the clicks on the form's UI thread, because WinForms controls
                    // must not be changed from this polling thread.
                    form.Invoke((Action)(() =>
                    {
                        if (code != null)
                            form.Controls.OfType<TextBox>().Single().Text = code;
                        (code != null ? form.AcceptButton : form.CancelButton).PerformClick();
                    }));
                    return;
                }
            }) { IsBackground = true }.Start();
            return answer;
        }

        private sealed class Answering : IDisposable
        {
            public volatile bool Done;

            public void Dispose() => Done = true;
        }

        private ApiloApi LoggedIn()
        {
            var api = new ApiloApi { Url = Server.Url };
            using (Answer("kod-1"))
                Assert.True(api.Login("apilo-klient", "apilo-tajne"));
            return api;
        }

        [Fact]
        public void LoginStoresTheTokenReusesItAndRefreshesItWhenExpiring()
        {
            // The user cancels the dialog, so Login returns false instead of throwing.
            using (Answer(null))
                Assert.False(new ApiloApi { Url = Server.Url }.Login("apilo-klient", "apilo-tajne"));

            LoggedIn();
            var stored = credentials.Read(ApiloApi.TARGET_NAME).ReadObject<Token>();

            // Cancel is armed, yet Login succeeds with the same access token: the stored unexpired
            // token is reused and no code is needed.
            using (Answer(null))
                Assert.True(new ApiloApi { Url = Server.Url }.Login("apilo-klient", "apilo-tajne"));
            Assert.Equal(stored.AccessToken, credentials.Read(ApiloApi.TARGET_NAME).ReadObject<Token>().AccessToken);

            // Setting the expiry to now makes the stored token count as expiring, so the next
            // Login must refresh it.
            stored.AccessTokenExpireAt = DateTime.Now;
            credentials.Write(ApiloApi.TARGET_NAME, "apilo-klient", stored.WriteObject());
            var refreshed = new ApiloApi { Url = Server.Url };
            // No Answer is armed here, so this Login succeeds only through the refresh token,
            // without any dialog.
            Assert.True(refreshed.Login("apilo-klient", "apilo-tajne"));
            var renewed = credentials.Read(ApiloApi.TARGET_NAME).ReadObject<Token>();
            Assert.NotEqual(stored.AccessToken, renewed.AccessToken);
            Assert.False(renewed.IsExpiring());
            Assert.NotEmpty(refreshed.GetOrderStatuses(new PageQuery(), new FilterQuery()).List);
        }

        [Fact]
        public void WrongCodeOrSecretFailsWithServerMessageAndDropsTheToken()
        {
            // An expired token whose refresh token the server does not know: Login tries to
            // refresh and fails.
            credentials.Write(ApiloApi.TARGET_NAME, "apilo-klient", "{\"accessToken\":\"stary\",\"refreshToken\":\"nieznany\",\"accessTokenExpireAt\":\"2020-01-01T00:00:00\"}");
            // The WebException message joins the HTTP status text with the server's error message.
            Assert.Equal("Unauthorized Invalid authorization code or refresh token",
                Assert.Throws<WebException>(() => new ApiloApi { Url = Server.Url }.Login("apilo-klient", "apilo-tajne")).Message);
            // After the failed refresh the credential entry is gone, so the next Login starts from
            // the dialog again.
            Assert.Null(credentials.Read(ApiloApi.TARGET_NAME));

            using (Answer("kod-1"))
                Assert.Equal("Unauthorized Invalid client credentials",
                    Assert.Throws<WebException>(() => new ApiloApi { Url = Server.Url }.Login("apilo-klient", "zle")).Message);
        }

        [Fact]
        public void OrdersByStatusReadInFullWithTheirProducts()
        {
            var api = LoggedIn();
            // Page 1 with page size 1, newest first; status 7 matches two orders, hence Count 2
            // and Pages 2.
            var sorted = new PageQuery(1, 1);
            sorted.Order.Add(new SortOrder("Date", SortDirection.Descending));
            var page = api.GetOrders(sorted, new FilterQuery(), 7);
            Assert.Equal(new[] { 2, 2 }, new[] { page.Count, page.Pages });
            Assert.Equal("AL0003", page.List.Single().OrderId);
            // A paymentType filter with status 0 narrows the orders to a single one.
            Assert.Equal("AL0002", api.GetOrders(new PageQuery(), new FilterQuery("paymentType", 2), 0).List.Single().OrderId);

            // Reuses the sorted query; page 2 of size 1 holds the older of the two status-7
            // orders.
            sorted.PageNumber = 2;
            var order = api.GetOrders(sorted, new FilterQuery(), 7).List.Single();
            Assert.Equal(new object[] { "AL0001", "jan@kowalski.pl", 138m, 15m, 1, "Przelew", "InPost Paczkomaty", "Kowalski Sp. z o.o.", "Długa 5", "Wieliczka", true, "Proszę o fakturę" },
                new object[] { order.OrderId, order.Email, order.Total, order.TotalShipping, order.ProductsCount, order.PaymentForm, order.TransportationMethod,
                    order.BillingAddress.Company, order.BillingAddress.Street, order.DeliveryAddress.City, order.InvoiceRequired, order.Notes });
            // The shipping line is listed as a product with an empty code; TaxValue is shown to
            // two decimals.
            Assert.Equal(new[] { "Kubek KUB 2 23% 23.00", "Wysyłka  1 23% 2.80" },
                api.GetOrderProducts("AL0001", new PageQuery()).List.Select(o => $"{o.Name} {o.Code} {o.Quantity} {o.Tax} {o.TaxValue:0.00}"));
            Assert.Equal(new[] { "Nowe", "Opłacone", "Wysłane" }, api.GetOrderStatuses(new PageQuery(), new FilterQuery()).List.Select(o => o.Name));
        }

        [Fact]
        public void ProductsActiveOrAllAndFoundBySkuAndEan()
        {
            var api = LoggedIn();
            // The active flag leaves two of the three products; the empty first argument is passed
            // to every product call here.
            var active = api.GetProducts("", true, ProductView.ProductsOnly, new PageQuery(), new FilterQuery());
            Assert.Equal(new[] { "501 Kubek KUB 12 61.50", "502 Książka KS 3 54.00" }, active.List.Select(o => $"{o.ProductId} {o.Name} {o.Code} {o.Stock} {o.Price}"));
            Assert.Equal(3, api.GetProducts("", false, ProductView.ProductsOnly, new PageQuery(), new FilterQuery()).Count);
            Assert.Equal("Czajnik", api.GetProductByCode("", "CZAJ").Name);
            Assert.Equal("Książka", api.GetProductByEan("", "9788301000001").Name);
            // An EAN that no product has yields null instead of an exception.
            Assert.Null(api.GetProductByEan("", "000"));
        }

        [Fact]
        public void StockAndPriceUpdatesChangeOneProduct()
        {
            var api = LoggedIn();
            Assert.True(api.UpdateProductStock("", "501", "", "", 7));
            Assert.True(api.UpdateProductPrice("", "501", "", "", 59.90m, 23));
            // An unknown product id returns false instead of throwing.
            Assert.False(api.UpdateProductPrice("", "999", "", "", 1m, 23));
            var product = api.GetProductByCode("", "KUB");
            Assert.Equal(new[] { 7m, 59.90m }, new[] { product.Stock, product.Price });
        }

        [Fact]
        public void AfterLogoutCallsNeedAuthentication()
        {
            var api = LoggedIn();
            // After Logout the same object has no token, so the next call fails with the
            // no-authentication message.
            Assert.True(api.Logout());
            Assert.Equal("Brak uwierzytelnienia", Assert.Throws<ECommerceException>(() => api.GetOrders(new PageQuery(), new FilterQuery(), 0)).Message);
        }
    }
}
