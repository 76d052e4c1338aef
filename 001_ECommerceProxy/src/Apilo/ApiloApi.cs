/*
 * Connects the generic order and product interfaces to a remote REST service over HttpWebRequest,
 * using bearer-token authentication. Login must succeed first. It takes a token saved in the
 * Windows credential store under TARGET_NAME, or shows a dialog to get an authorization code and
 * exchanges it for one, and it refreshes a token that is expiring. It then caches payment forms
 * and carrier accounts in static properties. Reads go through Get and stock or price updates
 * through Patch, and both refuse to run while the token field is null. List methods fetch one page
 * of summaries, then request each item's details separately.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using WeldeRia.MK.ECommerce.Apilo.Formatters;
using WeldeRia.MK.ECommerce.Apilo.Model;
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Apilo
{
    public class ApiloApi : IApi, IApiOrders, IApiProducts
    {
        /// <summary>
        /// Credential-store key under which Login reads, writes and deletes the serialized token.
        /// </summary>
        public const string TARGET_NAME = "Mała Księgowość \"Rzeczpospolitej\" - ECommerce Apilo";

        /// <summary>
        /// Set only through the Url setter and still null before that, so Url must be assigned
        /// before any request is built from it.
        /// </summary>
        Uri baseUri;
        WindowsCredentials windowsCredentials;
        public ApiloApi()
        {
            // ServicePointManager is process-wide, so creating any instance switches every later
            // HttpWebRequest in the process to TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }
        public string Url
        {
            get
            {
                return this.baseUri?.ToString();
            }
            set
            {
                string url = value;
                if (!string.IsNullOrEmpty(url) && !url.ToLower().StartsWith("https://") && !url.ToLower().StartsWith("http://"))
                {
                    url = "https://" + url;
                }
                this.baseUri = new Uri(url);
            }
        }
        public bool Diagnostics { get; set; }
        public int Instance { get; set; }
        public FormattersCollection Formatters
        {
            get
            {
                // Each read builds a new collection that maps the three query types to factories;
                // filter and paging queries use this service's own formatters rather than the
                // generic ones.
                return new FormattersCollection(
                new Dictionary<Type, Func<IFormatter>>
                {
                    {
                        typeof(QueryParameter),
                        () => new QueryParameterFormatter()
                    },
                    {
                        typeof(FilterQuery),
                        () => new Apilo.Formatters.FilterQueryFormatter()
                    },
                    {
                        typeof(PageQuery),
                        () => new Apilo.Formatters.PageQueryFormatter()
                    }
                });
            }
        }

        #region IApiOrders
        /// <summary>
        /// Makes one detail request for the whole order and pages its item list locally, so every
        /// page number costs the same request.
        /// </summary>
        public IPageResponse<IOrderProduct> GetOrderProducts(string orderId, PageQuery pageQuery)
        {
            var order = GetOrder(orderId);

            return new PageResponse<IOrderProduct>(pageQuery, order.OrderItems);
        }

        public IPageResponse<IOrder> GetOrders(PageQuery pageQuery, FilterQuery filterQuery, int orderStatusId)
        {
            // Runs before Get because pageQuery is formatted into the URL only afterwards.
            pageQuery.MapToApiProperties<WeldeRia.MK.ECommerce.Apilo.Model.Order>();

            QueryParameter orderStatusParam = null;

            // A status id of zero means no status filter, and the null parameter is passed on with
            // the other formattables.
            if (orderStatusId != 0)
            {
                orderStatusParam = new QueryParameter("orderStatus", orderStatusId);
            }

            var response = Get<OrdersList>("/rest/api/orders/", null, pageQuery, filterQuery, orderStatusParam);

            var orders = new List<IOrder>();

            // The list endpoint supplies only ids here, so a page of 20 orders costs 21 requests.
            foreach (var order in response.Orders) //fetch details
            {
                orders.Add(GetOrder(order.OrderId));
            }

            return new PageResponse<IOrder>
            {
                Count = response.TotalCount,
                List = orders.ToArray(),
                Page = pageQuery.PageNumber,
                Pages = (int)Math.Ceiling((decimal)response.TotalCount / pageQuery.PageSize)
            };
        }

        private OrderDetailed GetOrder(string orderId)
        {
            string raport = null;
            // With Diagnostics on, each order's response is also saved to a per-order file;
            // otherwise null is passed.
            if (this.Diagnostics)
            {
                raport = @"C:\MK\Raporty\Apilo-Orders-" + orderId + ".json";
            }

            var detailed = Get<OrderDetailed>("/rest/api/orders/" + orderId + "/", raport);
            // Overwrites whatever id the body carried, so the returned order always has the id
            // that was requested.
            detailed.OrderId = orderId;

            return detailed;
        }

        /// <summary>
        /// Static, so every instance shares it; it stays empty until a Login succeeds and is
        /// replaced on each one.
        /// </summary>
        internal static PaymentForm[] PaymentForms { get; set; } = new PaymentForm[0];

        private PaymentForm[] GetPaymentForms()
        {
            return Get<PaymentForm[]>("/rest/api/orders/payment/map/", null);
        }

        internal static CarrierAccount[] CarrierAccounts { get; set; } = new CarrierAccount[0];
        private CarrierAccount[] GetCarrierAccounts()
        {
            return Get<CarrierAccount[]>("/rest/api/orders/carrier-account/map/", null);
        }

        public IPageResponse<IOrderStatus> GetOrderStatuses(PageQuery pageQuery, FilterQuery filterQuery)
        {
            var orderStatuses = Get<WeldeRia.MK.ECommerce.Apilo.Model.OrderStatus[]>("/rest/api/orders/status/map/", null);

            return new PageResponse<IOrderStatus>(pageQuery, orderStatuses);
        }

        public bool Login(string userLogin, string password)
        {
            // The store object is rebuilt on every Login from the login and password joined with a
            // colon.
            this.windowsCredentials = new WindowsCredentials(userLogin + ":" + password);

            Token token = null;

            try
            {
                // Any failure to read or parse the saved token is swallowed, so Login falls
                // through to the dialog as if nothing were stored.
                try
                {
                    var data = this.windowsCredentials.Read(TARGET_NAME);

                    if (data != null)
                    {

                        token = data.ReadObject<Token>();
                    }
                }
                catch
                {
                }
                if (token == null)
                {
                    var loginForm = new ApiloLoginForm(userLogin, password);
                    // Only OK continues; cancelling or closing returns false and leaves the token
                    // field unchanged. The login and password become the client id and secret of
                    // the exchange.
                    switch (loginForm.ShowDialog())
                    {
                        case System.Windows.Forms.DialogResult.OK:
                            token = this.GenerateAccessToken(userLogin, password, loginForm.AuthCode);
                            this.windowsCredentials.Write(TARGET_NAME, userLogin, token.WriteObject());
                            break;
                        case System.Windows.Forms.DialogResult.Cancel:
                        default:
                            return false;
                    }
                }
                else if (token.IsExpiring())
                {
                    // The new token, which includes a new refresh token, is written back so the
                    // next Login starts from it.
                    token = this.RefreshToken(userLogin, password, token.RefreshToken);
                    this.windowsCredentials.Write(TARGET_NAME, userLogin, token.WriteObject());
                }

                // Assigned before the lookups below because Get refuses to run without it.
                this.token = token;

                if (token != null)
                {
                    ApiloApi.PaymentForms = GetPaymentForms();
                    ApiloApi.CarrierAccounts = GetCarrierAccounts();
                }

                return (token != null);
            }
            catch
            {
                // Any failure in the dialog, token exchange, refresh or the two lookups deletes
                // the saved token so the next Login starts fresh, then rethrows the original
                // exception.
                try
                {
                    this.windowsCredentials.Delete(TARGET_NAME);
                }
                catch
                {
                }
                throw;
            }
        }

        /// <summary>
        /// Sends Basic credentials, the UTF-8 bytes of clientId:clientSecret in Base64, with a JSON
        /// body of grant type authorization_code. A 401 becomes a WebException carrying the
        /// server's message and description, with the original kept as the inner exception; other
        /// failures propagate unchanged.
        /// </summary>
        public Token GenerateAccessToken(string clientId, string clientSecret, string authCode)
        {
            var auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(clientId + ":" + clientSecret));
            var json = @"{""grantType"": ""authorization_code"", ""token"": """ + authCode + @"""}";

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.MakeQuery(new Uri(baseUri, "/rest/auth/token/").ToString()));
            request.Method = "POST";
            // Clears the headers so the Basic Authorization header is the only one this code sets.
            request.Headers.Clear();
            request.Headers.Add("Authorization", "Basic " + auth);
            request.Accept = "application/json";
            request.ContentType = "application/json";
            request.WithContent(json);

            try
            {
                return request.GetResponse().ReadObject<Token>();
            }
            catch (WebException wex) when ((wex.Response as HttpWebResponse)?.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                var err = wex.Response.ReadObject<WeldeRia.MK.ECommerce.Apilo.Model.Error>();

                throw new WebException(err.Message + " " + err.Description, wex, wex.Status, wex.Response);
            }
        }

        /// <summary>
        /// Same request as GenerateAccessToken but with grant type refresh_token, and it converts
        /// 401 responses the same way.
        /// </summary>
        private Token RefreshToken(string userLogin, string password, string refreshToken)
        {
            var auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(userLogin + ":" + password));
            var json = @"{""grantType"": ""refresh_token"", ""token"": """ + refreshToken + @"""}";

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.MakeQuery(new Uri(baseUri, "/rest/auth/token/").ToString()));
            request.Method = "POST";
            request.Headers.Clear();
            request.Headers.Add("Authorization", "Basic " + auth);
            request.Accept = "application/json";
            request.ContentType = "application/json";
            request.WithContent(json);

            try
            {
                return request.GetResponse().ReadObject<Token>();
            }
            catch (WebException wex) when ((wex.Response as HttpWebResponse)?.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                var err = wex.Response.ReadObject<WeldeRia.MK.ECommerce.Apilo.Model.Error>();

                throw new WebException(err.Message + " " + err.Description, wex, wex.Status, wex.Response);
            }
        }

        public bool Logout()
        {
            // Clears only the in-memory token; the saved one stays, so a later Login may reuse it
            // without the dialog.
            this.token = null;
            return true;
        }


        public bool Forget()
        {
            return true;
        }


        public bool SetOrderStatus(string orderId, string orderStatus)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region IApiProducts
        public IPageResponse<IStorage> GetStorages(PageQuery pageQuery, FilterQuery filterQuery)
        {
            // Returns one empty page without contacting the service.
            var response = new PageResponse<IStorage> { Count = 0 };

            response.List = new WeldeRia.MK.ECommerce.Apilo.Model.Storage[0];

            response.Page = 1;
            response.Pages = 1;

            return response;
        }

        public IPageResponse<IProduct> GetProducts(string storageId, bool onlyActive, ProductView productView, PageQuery pageQuery, FilterQuery filterQuery)
        {
            if (onlyActive)
            {
                // Adds to the caller's FilterQuery itself, so passing the same object again with
                // onlyActive adds a second status filter.
                filterQuery.Filters.Add(new Filter("status", 1));
            }

            var response = Get<ProductsList>("/rest/api/warehouse/product/", null, pageQuery, filterQuery);

            var products = new List<IProduct>();

            // Like GetOrders, one detail request follows for each product on the page, using the
            // numeric id converted to text.
            foreach (var product in response.Products) //fetch details
            {
                products.Add(GetProduct(Convert.ToString(product.Id)));
            }

            return new PageResponse<IProduct>
            {
                Count = response.TotalCount,
                List = products.ToArray(),
                Page = pageQuery.PageNumber,
                Pages = (int)Math.Ceiling((decimal)response.TotalCount / pageQuery.PageSize)
            };
        }

        private ProductDetailed GetProduct(string productId)
        {
            return Get<ProductDetailed>("/rest/api/warehouse/product/" + productId + "/", null);
        }

        public IProduct GetProductByCode(string storageId, string code)
        {
            // The query string is built here and passed to Get as the path with no formattables.
            // storageId is not used. Only the first matching product is returned, and the result
            // is null when Products is null or empty.
            var response = this.Get<WeldeRia.MK.ECommerce.Apilo.Model.ProductsList>(this.MakeQuery("/rest/api/warehouse/product/", new WeldeRia.MK.ECommerce.Generic.Model.FilterQuery("sku", code)), null);
            var product = response.Products?.FirstOrDefault();

            if (product == null)
            {
                return null;
            }

            return GetProduct(Convert.ToString(product.Id));
        }

        public IProduct GetProductByEan(string storageId, string ean)
        {
            // Same lookup as GetProductByCode, filtering on ean instead of sku.
            var response = this.Get<WeldeRia.MK.ECommerce.Apilo.Model.ProductsList>(this.MakeQuery("/rest/api/warehouse/product/", new WeldeRia.MK.ECommerce.Generic.Model.FilterQuery("ean", ean)), null);
            var product = response.Products?.FirstOrDefault();

            if (product == null)
            {
                return null;
            }

            return GetProduct(Convert.ToString(product.Id));
        }

        public bool UpdateProductStock(string storageId, string productId, string variantId, string stockId, decimal stock)
        {
            // Sends a one-element array. Only productId is used, and it must parse as an int or
            // int.Parse throws FormatException. True only when the service reports exactly one
            // change.
            var response = Patch<ProductStockUpdate[], ProductPatchResponse>("/rest/api/warehouse/product/", new[]
            {
                new ProductStockUpdate {
                    ProductId = int.Parse(productId),
                    Quantity = stock
                }
            });

            return response.Changes == 1;
        }

        public bool UpdateProductPrice(string storageId, string productId, string variantId, string stockId, decimal price, decimal vatRate)
        {
            // Sends the price as the gross PriceWithTax; vatRate, storageId, variantId and stockId
            // are not used. The result means the same as in UpdateProductStock.
            var response = Patch<ProductPriceUpdate[], ProductPatchResponse>("/rest/api/warehouse/product/", new[]
            {
                new ProductPriceUpdate {
                    ProductId = int.Parse(productId),
                    PriceWithTax = price
                }
            });

            return response.Changes == 1;
        }


        public bool UpdateProductPrice2(string storageId, string productId, string variantId, string stockId, decimal price, decimal vatRate)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Request helpers

        /// <summary>
        /// Combines baseUri with path, so an absolute path replaces any path in the base. The query
        /// comes from the formattables, and the body is deserialized into T, optionally also saved
        /// to saveResponseToFile.
        /// </summary>
        private T Get<T>(string path, string saveResponseToFile, params IUrlFormattable[] formattables)
        {
            if (this.token == null)
                throw new ECommerceException("Brak uwierzytelnienia");

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.MakeQuery(new Uri(baseUri, path).ToString(), formattables));
            request.Method = "GET";
            request.Accept = "application/json";
            request.Headers.Add("Authorization", "Bearer " + this.token.AccessToken);

            return request.GetResponse().ReadObject<T>(saveResponseToFile);
        }
        /// <summary>
        /// Set only by Login and cleared by Logout; Get and Patch check it before every request.
        /// </summary>
        private Token token;

        private TResponse Patch<TRequest, TResponse>(string path, TRequest payload, params IUrlFormattable[] formattables)
        {
            if (this.token == null)
                throw new ECommerceException("Brak uwierzytelnienia");

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.MakeQuery(new Uri(baseUri, path).ToString(), formattables));
            request.Method = "PATCH";
            request.Accept = "application/json";
            request.Headers.Add("Authorization", "Bearer " + this.token.AccessToken);
            // A null payload sends a PATCH with no body and no content type.
            if (payload != null)
            {
                request.ContentType = "application/json";

                var content = payload.WriteObject();
                var body = Encoding.UTF8.GetBytes(content);

                // Uses the UTF-8 byte count rather than the string length, because a character
                // such as "ł" takes two bytes.
                request.ContentLength = body.Length;

                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                    stream.Close();
                }
            }
            return request.GetResponse().ReadObject<TResponse>();
        }
        #endregion
    }
}
