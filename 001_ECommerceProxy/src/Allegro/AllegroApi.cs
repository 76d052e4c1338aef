/*
 * Adapts the Allegro REST API to the generic order interfaces by reading checkout forms and
 * turning them into generic orders, product rows and addresses, and signs in through the OAuth
 * device flow. The token is kept in the injected secure storage, so Login must succeed before
 * GetOrders or GetOrderProducts, which throw without it. OnUnauthorized is handed to every
 * provider request and clears the token when a request is rejected. Building order rows makes one
 * extra offer request per line item to get EAN and VAT rate. The sandbox subclass only swaps the
 * API and auth base URLs.
 */
using WeldeRia.MK.ECommerce.Allegro.Auth;
using WeldeRia.MK.ECommerce.Allegro.Model;
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using File = System.IO.File;

namespace WeldeRia.MK.ECommerce.Allegro
{
    /// <summary>
    /// Points both the API and the auth base URL at the sandbox environment; like the base class,
    /// its Url setter ignores assignments.
    /// </summary>
    public class AllegroSandboxApi : AllegroApi
    {
        public override string Url { get => "https://api.allegro.pl.allegrosandbox.pl"; set { } }
        protected override string AuthUrl => "https://allegro.pl.allegrosandbox.pl/auth/oauth";
    }

    public class AllegroApi : IApi, IApiOrders
    {
        private readonly IAllegroResourcesProvider allegroResourcesProvider;
        private readonly IAllegroSecureStorage allegroSecureStorage;
        /// <summary>
        /// Per-instance cache of category parameter lists keyed by category id, added to only after
        /// a fetch that does not throw and never evicted, so a failed lookup is retried on the next
        /// call.
        /// </summary>
        private readonly IDictionary<string, ParametersList> parametersListCache;

        public virtual string Url { get => "https://api.allegro.pl"; set { } }
        /// <summary>
        /// Instance is kept in the secure storage next to the token, not in this object.
        /// </summary>
        public int Instance { get => allegroSecureStorage.Instance; set => allegroSecureStorage.Instance = value; }

        protected virtual string AuthUrl => "https://allegro.pl/auth/oauth";
        /// <summary>
        /// Token reads and writes go straight to the secure storage; a null token makes the order
        /// methods throw.
        /// </summary>
        protected OAuthTokenResponse Token { get => allegroSecureStorage.Token; private set => allegroSecureStorage.Token = value; }

        /// <summary>
        /// Default wiring with the concrete resources provider and secure storage.
        /// </summary>
        public AllegroApi() : this(new AllegroResourcesProvider(), new AllegroSecureStorage()) { }

        public AllegroApi(IAllegroResourcesProvider allegroResourcesProvider, IAllegroSecureStorage allegroSecureStorage)
        {
            this.allegroResourcesProvider = allegroResourcesProvider;
            this.allegroSecureStorage = allegroSecureStorage;
            this.parametersListCache = new Dictionary<string, ParametersList>();
        }

        /// <summary>
        /// Each read builds a fresh collection that can format only QueryParameter values.
        /// </summary>
        public FormattersCollection Formatters
        {
            get { return new FormattersCollection(
                new Dictionary<Type, Func<IFormatter>>
                {
                    { typeof(Generic.QueryParameter), () => new Generic.Formatters.QueryParameterFormatter() }
                })
                ;
            }
        }

        /// <summary>
        /// When true, the single-form, offer and category reads pass the provider a local JSON file
        /// path named after the requested id; the order list read never does.
        /// </summary>
        public bool Diagnostics { get; set; } = false;

        /// <summary>
        /// Loads one checkout form and flattens it into product rows. The page query is not sent
        /// with the request; all rows are wrapped in a page response built from it.
        /// </summary>
        public IPageResponse<IOrderProduct> GetOrderProducts(string orderId, PageQuery pageQuery)
        {
            if (Token == null)
                throw new ECommerceException("Brak uwierzytelnienia");

            string rawResponsePath = null;

            if (Diagnostics)
                rawResponsePath = $"C:\\MK\\Raporty\\Allegro-Checkout-Forms-{orderId}.json";

            var products = allegroResourcesProvider.Get<CheckoutForm>(this.MakeQuery($"{Url}/order/checkout-forms/{orderId}"), Token.AccessToken, OnUnauthorized, rawResponsePath)
                .LineItems
                .Select(o =>
                {
                    // GetProductOffer returns null for a missing id or on any failure, so Ean and
                    // Tax then stay null instead of failing the whole order.
                    var offer = GetProductOffer(o.Offer?.Id);
                    // A line item with two selected services yields three rows: the offer at its
                    // unit price and quantity, then each service with its definition id as code,
                    // empty EAN and no tax rate.
                    return (new OrderProduct[] {
                        new OrderProduct
                        {
                            // Code is the seller's external offer id, not the marketplace offer
                            // id.
                            Code = o.Offer?.External?.Id,
                            Discount = 0,
                            Ean = offer?.Ean,
                            Name = o?.Offer?.Name,
                            Price = o?.Price?.Amount ?? 0,
                            Quantity = o?.Quantity ?? 0,
                            Unit = null,
                            Tax = offer?.VatRate,
                            TaxValue = 0
                        }
                    }).Union(o.SelectedAdditionalServices.Select(a => new OrderProduct
                    {
                        Code = a.DefinitionId,
                        Ean = "",
                        Discount = 0,
                        Name = a?.Name,
                        Price = a?.Price?.Amount ?? 0,
                        Quantity = a?.Quantity != null ? a.Quantity.Value : 0,
                        Unit = null,
                        Tax = null,
                        TaxValue = 0
                    }));
                })
                .SelectMany(o => o)
                .ToList();

            return new Generic.PageResponse<IOrderProduct>(pageQuery, products);
        }

        /// <summary>
        /// Clearing the token here makes later order calls throw until Login stores a new one.
        /// </summary>
        public void OnUnauthorized()
        {
            this.Token = null;
        }

        /// <summary>
        /// Builds the checkout-form list query from limit and offset, an optional buyer-login
        /// filter, an optional fulfillment status and a newest-purchase-first sort. Example:
        /// PageSize 20 and TotalCount 45 give Pages = ceil(45 / 20) = 3.
        /// </summary>
        public IPageResponse<IOrder> GetOrders(PageQuery pageQuery, FilterQuery filterQuery, int orderStatusId)
        {
            if (Token == null)
                throw new ECommerceException("Brak uwierzytelnienia");

            var parameters = new List<IUrlFormattable>
            {
                new QueryParameter("limit", pageQuery.PageSize),
                new QueryParameter("offset", pageQuery.Offset),
            };

            // Only UserId filters with the '~' operator are turned into parameters and all others
            // are dropped; '%' wildcards are stripped, so 'abc%' becomes buyer login 'abc'.
            foreach (var filter in filterQuery.Filters)
            {
                if (filter.Field == "UserId" && filter.Operator == "~")
                {
                    parameters.Add(new QueryParameter("buyer.login", System.Convert.ToString(filter.Value).Replace("%", "")));
                }
            }

            // The status id is mapped to its API code through the static repository; an unknown id
            // or empty code leaves the status parameter out.
            var orderStatusCode = OrderStatus.Repository.FirstOrDefault(o => o.Id == orderStatusId)?.Code;
            if (!string.IsNullOrEmpty(orderStatusCode))
            {
                parameters.Add(new QueryParameter("fulfillment.status", orderStatusCode));
            }

            // The minus prefix sorts descending by purchase time of the line items.
            parameters.Add(new QueryParameter("sort", "-lineItems.boughtAt"));

            var response = this.allegroResourcesProvider.Get<CheckoutFormList>(this.MakeQuery($"{Url}/order/checkout-forms", parameters.ToArray()), Token.AccessToken, OnUnauthorized, null);

            // A null TotalCount counts as 0, giving Count 0 and Pages 0.
            return new Generic.PageResponse<IOrder>
            {
                Count = response.TotalCount ?? 0,
                Page = pageQuery.PageNumber,
                Pages = (int)Math.Ceiling((decimal)(response.TotalCount ?? 0) / pageQuery.PageSize),
                List = response.CheckoutForms.Select(o => CreateOrder(o))
                    .ToArray()
            };
        }

        /// <summary>
        /// Falls back in order from invoice address to delivery address to buyer data to an empty
        /// Address, so the result is never null.
        /// </summary>
        private Address CreateBillingAddress(CheckoutForm o)
        {
            Address result = CreateAddress(o?.Invoice?.Address);

            if (result == null)
                result = CreateAddress(o?.Delivery?.Address) ?? CreateAddress(o?.Buyer) ?? new Address();

            return result;
        }

        /// <summary>
        /// A pickup point takes precedence over the delivery address, and an empty Address is the
        /// last fallback, so the result is never null.
        /// </summary>
        private Address CreateDeliveryAddress(CheckoutForm o)
        {
            var result = CreateAddress(o?.Delivery?.PickupPoint);

            if (result == null)
                result = CreateAddress(o?.Delivery?.Address) ?? new Address();

            return result;
        }

        /// <summary>
        /// Buyer-based addresses carry no phone and no tax id.
        /// </summary>
        private Address CreateAddress(CheckoutFormBuyerReference buyer)
        {
            if (buyer == null)
                return null;
            return new Address
            {
                City = buyer.Address?.City,
                Company = buyer.CompanyName,
                Country = MapCountry(buyer.Address?.CountryCode),
                Name = buyer.Name,
                Phone = null,
                Postcode = buyer.Address?.PostCode,
                Street = buyer.Address?.Street,
                TaxIdentificationNumber = null
            };
        }

        /// <summary>
        /// The name comes from the natural-person block and the company from the company block,
        /// each null when its block is missing; this is the only builder that sets a tax id.
        /// </summary>
        private Address CreateAddress(CheckoutFormInvoiceAddress invoiceAddress)
        {
            if (invoiceAddress == null)
                return null;

            return new Address
            {
                City = invoiceAddress.City,
                Company = invoiceAddress.Company?.Name,
                Country = MapCountry(invoiceAddress.CountryCode),
                Name = invoiceAddress.NaturalPerson?.Name,
                Phone = null,
                Postcode = invoiceAddress.ZipCode,
                Street = invoiceAddress.Street,
                TaxIdentificationNumber = invoiceAddress.Company?.TaxId
            };
        }

        /// <summary>
        /// Country is fixed to Polska here. Company joins name and description, so name 'P1' with
        /// description 'Kiosk' becomes 'P1 - Kiosk'.
        /// </summary>
        private Address CreateAddress(CheckoutFormDeliveryPickupPoint deliveryPickupPoint)
        {
            if (deliveryPickupPoint == null)
                return null;
            return new Address
            {
                City = deliveryPickupPoint.Address?.City,
                Company = $"{deliveryPickupPoint.Name} - {deliveryPickupPoint.Description}",
                Country = "Polska",
                Name = null,
                Phone = null,
                Postcode = deliveryPickupPoint.Address?.ZipCode,
                Street = deliveryPickupPoint.Address?.Street,
                TaxIdentificationNumber = null
            };
        }

        /// <summary>
        /// The only builder that fills Phone.
        /// </summary>
        private Address CreateAddress(CheckoutFormDeliveryAddress deliveryAddress)
        {

            if (deliveryAddress == null)
                return null;
            return new Address
            {
                City = deliveryAddress.City,
                Company = deliveryAddress.CompanyName,
                Country = MapCountry(deliveryAddress.CountryCode),
                Name = deliveryAddress.Name,
                Phone = deliveryAddress.PhoneNumber,
                Postcode = deliveryAddress.PostCode,
                Street = deliveryAddress.Street,
                TaxIdentificationNumber = null
            };
        }

        /// <summary>
        /// Maps one checkout form to a generic Order. Missing amounts become 0 and missing nested
        /// values become null.
        /// </summary>
        private Order CreateOrder(CheckoutForm o)
        {
            var result = new Order
            {
                BillingAddress = CreateBillingAddress(o),
                DeliveryAddress = CreateDeliveryAddress(o),
            };

            // The order date is the latest BoughtAt among the line items, converted to local time
            // and formatted as yyyy-MM-dd HH:mm.
            result.Date = o.LineItems
             .Select(l => l.BoughtAt)
             .Max()
             .ToLocalTime()
             .ToString("yyyy-MM-dd HH:mm") ?? o?.Payment?.FinishedAt?.ToLocalTime().ToString("yyyy-MM-dd HH:mm") ?? o.UpdatedAt?.ToLocalTime().ToString("yyyy-MM-dd HH:mm");


            // The first ten characters of the guaranteed-from timestamp give its yyyy-MM-dd date
            // part; Substring throws on a shorter non-null string.
            result.DeliveryDate = o?.Delivery?.Time?.Guaranteed?.From?.Substring(0, 10);

            result.UserId = o?.Buyer?.Login;
            result.Email = o?.Buyer?.Email;

            result.Notes = o?.MessageToSeller;

            // Counts line items, not units and not additional-service rows.
            result.ProductsCount = o?.LineItems?.Count ?? 0;
            // A known provider wins over the payment type, and 'inna' is the last fallback:
            // provider PAYU gives 'PayU' whatever the type, while an unknown provider with type
            // CASH_ON_DELIVERY gives 'gotówka'.
            result.PaymentForm = MapProvider(o.Payment?.Provider) ?? MapPaymentType(o.Payment?.Type) ?? "inna";

            result.Total = o?.LineItems?.Sum(l => (l.Price?.Amount ?? 0) * l.Quantity) ?? 0;
            result.TotalShipping = o?.Delivery?.Cost?.Amount ?? 0;
            result.TotalPaid = o?.Payment?.PaidAmount?.Amount ?? 0;

            result.TransportationMethod = o?.Delivery?.Method?.Name;

            // The reverse of the GetOrders lookup maps the API status code to the repository id,
            // or to 0 when no entry matches.
            result.OrderStatusId = OrderStatus.Repository.FirstOrDefault(os => os.Code == o?.Fulfillment?.Status)?.Id ?? 0;

            result.OrderId = o?.Id;

            result.InvoiceRequired = o?.Invoice?.Required ?? false;

            result.Currency = o?.Summary?.TotalToPay?.Currency;

            return result;
        }


        /// <summary>
        /// Returns null for an empty id or on any exception, including a null Token, whose access
        /// is inside the try. Successful results are served from the cache on later calls.
        /// </summary>
        public ParametersList GetCategoryParameters(string categoryId)
        {
            if (string.IsNullOrEmpty(categoryId))
                return null;

            if (this.parametersListCache.ContainsKey(categoryId))
            {
                return this.parametersListCache[categoryId];
            }

            try
            {
                string rawResponsePath = null;
                if (Diagnostics)
                    rawResponsePath = $"C:\\MK\\Raporty\\Allegro-Category-{categoryId}-Parameters.json";

                var parametersList = this.allegroResourcesProvider.Get<ParametersList>(this.MakeQuery($"{Url}/sale/categories/{categoryId}/parameters"), Token.AccessToken, OnUnauthorized, rawResponsePath);
                this.parametersListCache.Add(categoryId, parametersList);
                return parametersList;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Pobiera informacje o pozycji allegro. W szczególności zwraca stawkę VAT.
        /// </summary>
        /// <param name="offerId"></param>
        /// <returns></returns>
        private ProductOffer GetProductOffer(string offerId)
        {
            // Any exception here becomes null, so order rows still map, only without EAN and VAT
            // rate.
            if (string.IsNullOrEmpty(offerId))
                return null;
            try
            {
                string rawResponsePath = null;
                if (Diagnostics)
                    rawResponsePath = $"C:\\MK\\Raporty\\Allegro-Product-Offer-{offerId}.json";

                return this.allegroResourcesProvider.Get<ProductOffer>(this.MakeQuery($"{Url}/sale/product-offers/{offerId}"), Token.AccessToken, OnUnauthorized, rawResponsePath);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// An unknown provider gives null so that CreateOrder falls through to the payment type.
        /// </summary>
        private string MapProvider(string provider)
        {
            switch(provider)
            {
                case "OFFLINE":
                    return "offline";
                case "P24":
                    return "P24";
                case "PAYU":
                    return "PayU";
                default:
                    return null;
            }
        }

        /// <summary>
        /// SPLIT_PAYMENT gets the same label as WIRE_TRANSFER.
        /// </summary>
        private string MapPaymentType(string type)
        {
            switch(type)
            {
                case "CASH_ON_DELIVERY":
                    return "gotówka";
                case "WIRE_TRANSFER":
                    return "przelew";
                case "ONLINE":
                    return "online";
                case "SPLIT_PAYMENT":
                    return "przelew";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Null, empty and PL all become 'Polska'; any other code is returned unchanged, so 'DE'
        /// stays 'DE'.
        /// </summary>
        private static string MapCountry(string countryCode)
        {
            if (string.IsNullOrEmpty(countryCode))
            {
                return "Polska";
            }
            if (countryCode == "PL")
            {
                return "Polska";
            }

            return countryCode;
        }

        /// <summary>
        /// Returns the whole static status list; filterQuery is not applied.
        /// </summary>
        public IPageResponse<IOrderStatus> GetOrderStatuses(PageQuery pageQuery, FilterQuery filterQuery)
        {
            return new Generic.PageResponse<IOrderStatus>(pageQuery, OrderStatus.Repository);
        }

        /// <summary>
        /// Logowanie
        /// https://developer.allegro.pl/auth/#7.-Device-Flow
        /// </summary>
        /// <param name="userLogin">Client ID</param>
        /// <param name="password">Client Secret</param>
        /// <returns></returns>
        public bool Login(string userLogin, string password)
        {
            // Client id and secret are joined as id:secret and Base64-encoded for the HTTP Basic
            // header on every token request below.
            var clientIdSecret = Encoding.UTF8.GetBytes($"{userLogin}:{password}");
            var base64 = Convert.ToBase64String(clientIdSecret);

            // With a stored token the refresh-token grant is tried first. On success the method
            // returns at once, and any failure falls through to the full device flow.
            if (Token != null)
            {
                // Odswierzenie tokena
                var request = (HttpWebRequest)WebRequest.Create($"{AuthUrl}/token?grant_type=refresh_token&refresh_token={Token.RefreshToken}");
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.Headers.Add("Authorization", $"Basic {base64}");
                request.WithContent($"client_id={userLogin}");

                try
                {
                    var tokenResponse = request.GetResponse<OAuthTokenResponse>();
                    Token = tokenResponse;
                    return true;
                }
                catch
                {
                    // W przypadku niepowodzenia po prostu wyswietla formatke uwierzytelnienia.
                } 
            }

            // Start point of the device-code lifetime; the worker adds ExpiresIn seconds to it.
            var expirationDateTime = DateTime.Now;

            var deviceFlowRequest = (HttpWebRequest)WebRequest.Create($"{AuthUrl}/device");
            deviceFlowRequest.Method = "POST";
            deviceFlowRequest.ContentType = "application/x-www-form-urlencoded";
            deviceFlowRequest.Headers.Add("Authorization", $"Basic {base64}");
            deviceFlowRequest.WithContent($"client_id={userLogin}");

            // Device authorization returns the device code, the verification URI, the expiry and
            // the polling interval used below.
            OAuthChallengeResponse challengeResponse = deviceFlowRequest.GetAllegroResponse<OAuthChallengeResponse>();

            // Opens the verification page in the default browser so the user can approve the
            // device.
            System.Diagnostics.Process.Start(challengeResponse.VerificationUriComplete);

            // The mutex and the shared form variable are used by both the dialog code and the
            // completion handler when deciding whether to show or close the form.
            using (var mutex = new Mutex())
            {
                AllegroLoginForm form = null;

                var backgroundWorker = new BackgroundWorker();

                // Polls the token endpoint with the device code until a token is stored, the code
                // expires or the worker is cancelled.
                backgroundWorker.DoWork += (object sender, DoWorkEventArgs e) =>
                {
                    expirationDateTime = expirationDateTime.AddSeconds(challengeResponse.ExpiresIn);
                    while (DateTime.Now < expirationDateTime && !backgroundWorker.CancellationPending)
                    {
                        // Próba odebrania tokena
                        deviceFlowRequest = (HttpWebRequest)WebRequest.Create($"{AuthUrl}/token?grant_type=urn:ietf:params:oauth:grant-type:device_code&device_code={challengeResponse.DeviceCode}");
                        deviceFlowRequest.Method = "POST";
                        deviceFlowRequest.Headers.Add("Authorization", $"Basic {base64}");

                        try
                        {
                            var tokenResponse = deviceFlowRequest.GetResponse<OAuthTokenResponse>();
                            Token = tokenResponse;
                        }
                        catch(WebException ex)
                        {
                            // The error body is read as an OAuth error; a WebException without a
                            // response gives null and is rethrown.
                            var allegroErrorResponse = ex.Response?.ReadAllegroObject<OAuthErrorReponse>();
                            // On authorization_pending or slow_down polling continues after
                            // Interval seconds in 100 ms steps, so Interval 5 means 50 steps. Each
                            // step checks cancellation, so no more sleeping happens once the
                            // worker is cancelled. Any other error is rethrown and ends the
                            // worker.
                            if(allegroErrorResponse?.Error == "authorization_pending" ||  allegroErrorResponse?.Error == "slow_down")
                            {
                                for (int i = 0; i < challengeResponse.Interval * 10; i++)
                                    if (!backgroundWorker.CancellationPending)
                                        System.Threading.Thread.Sleep(100);

                                continue;
                            }
                            throw;
                        }
                        
                        // Reached only after a token was stored.
                        break;
                    }
                };

                // Whatever ends the polling, this handler closes the dialog so that ShowDialog
                // returns; ObjectDisposedException is ignored for a form that is already disposed.
                backgroundWorker.RunWorkerCompleted += (sender, e) =>
                {
                    try
                    {
                        if (mutex.WaitOne(250))
                        {
                            if (form != null)
                            {
                                form.Close();
                                form = null;

                                mutex.ReleaseMutex();
                            }
                        }
                        else
                            form.Close();
                    }
                    catch(ObjectDisposedException)
                    {
                    }
                };

                // Without this, CancelAsync on the worker throws InvalidOperationException and
                // CancellationPending never turns true.
                backgroundWorker.WorkerSupportsCancellation = true;

                using (form = new AllegroLoginForm(backgroundWorker))
                {
                    // Polling starts before the dialog is shown, so a fast approval can finish
                    // while it opens.
                    backgroundWorker.RunWorkerAsync();

                    if (mutex.WaitOne(250))
                    {
                        if (form != null)
                        {
                            // The dialog is owned by a new maximized top-most form so it shows
                            // over other windows.
                            form.ShowDialog(new Form { WindowState = FormWindowState.Maximized, TopMost = true, TopLevel = true });
                        }

                        mutex.ReleaseMutex();
                    }
                }

                // Success means a non-empty access token is in storage once the dialog has closed.
                return !string.IsNullOrEmpty(Token?.AccessToken);
            }
        }

        /// <summary>
        /// Logout changes nothing; Forget is the method that clears the stored token.
        /// </summary>
        public bool Logout()
        {
            return true;
        }

        /// <summary>
        /// Clearing the token makes the next Login skip the refresh attempt and run the device
        /// flow.
        /// </summary>
        public bool Forget()
        {
            if (this.allegroSecureStorage != null)
            {
                Token = null;
            }
            return true;
        }

        /// <summary>
        /// Order status changes are not supported here; callers get NotSupportedException.
        /// </summary>
        public bool SetOrderStatus(string orderId, string orderStatus)
        {
            throw new NotSupportedException();
        }
    }
}
