/*
 * Wraps a shop's REST web API, reached under Url plus "/webapi/rest/", as a generic order and
 * product source: it reads orders, order lines, statuses, payments, shippings and products, and
 * writes stock, price and wholesale price back to product stocks. Login must succeed first,
 * because it stores the bearer token that Get and Put attach to every later request. Payment,
 * shipping, currency, option and option-value records are fetched by id once and then served from
 * per-instance dictionaries. Product reads can be expanded into one row per variant by loading
 * each product's stocks. Every response passes through Throttle, which waits one second once the
 * shop reports its call limit is reached.
 */
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;
using WeldeRia.MK.ECommerce.Shoper.Formatters;
using WeldeRia.MK.ECommerce.Shoper.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace WeldeRia.MK.ECommerce.Shoper
{
    public partial class ShoperApi : IApi, IApiOrders, IApiProducts
    {
        /// <summary>
        /// Null until a Login succeeds; Login clears it before trying, so a failed attempt also
        /// leaves the instance unauthenticated.
        /// </summary>
        AuthResponse authResponse;
        /// <summary>
        /// Backing field for Url, already normalised by the setter.
        /// </summary>
        string url;

        /// <summary>
        /// Cache for GetOption, keyed by option id; entries are added on first fetch and never
        /// removed for the life of the instance.
        /// </summary>
        readonly IDictionary<int, Option> options;
        readonly IDictionary<int, OptionValue> optionValues;
        /// <summary>
        /// Cache for GetPayment, filled lazily while GetOrders resolves payment names.
        /// </summary>
        readonly IDictionary<int, Payment> payments;
        readonly IDictionary<int, Shipping> shippings;
        readonly IDictionary<int, Currency> currencies;

        public ShoperApi()
        {
            // SecurityProtocol is a static setting, so creating any instance forces TLS 1.2 for
            // every later web request in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            options = new Dictionary<int, Option>();
            optionValues = new Dictionary<int, OptionValue>();
            payments = new Dictionary<int, Payment>();
            shippings = new Dictionary<int, Shipping>();
            currencies = new Dictionary<int, Currency>();
        }

        public string Url
        {
            get
            {
                return url;
            }
            set
            {
                url = value;
                if (!string.IsNullOrEmpty(url) && (!url.ToLower().StartsWith("https://") && !url.ToLower().StartsWith("http://")))
                {
                    url = "https://" + url;
                }
            }
        }

        public FormattersCollection Formatters
        {
            get
            {
                // A fresh collection is built on each read, mapping the three query types to
                // factories for this API's own formatters.
                return new FormattersCollection(new Dictionary<Type, Func<IFormatter>>
                {
                    { typeof(Filter), () => new FilterFormatter() },
                    { typeof(FilterQuery), () => new FilterQueryFormatter() },
                    { typeof(PageQuery), () => new PageQueryFormatter() },
                });
            }
        }

        [DebuggerStepThrough]
        public bool Login(string userLogin, string password)
        {
            if (string.IsNullOrEmpty(userLogin))
            {
                throw new ArgumentNullException("userLogin");
            }

            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException("password");
            }

            if (Url == null)
            {
                throw new InvalidOperationException("Url not set");
            }

            authResponse = null;
            // The credentials go as HTTP Basic auth, "login:password" Base64-encoded, on a POST
            // with no body; the response body is the token record.
            var request = WebRequest.Create(string.Format("{0}/webapi/rest/auth", Url));
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", "Basic " + Extensions.Base64Encode(string.Format("{0}:{1}", userLogin, password)));

            try
            {
                using (var response = request.GetResponse())
                {
                    // Throttle runs before reading the body so a burst of calls pauses here rather
                    // than failing on the next request.
                    Throttle(response);
                    authResponse = response.ReadObject<AuthResponse>();
                    return true;
                }
            }
            catch (WebException wex)
            {
                if (wex.Response != null)
                {
                    // Only a 401 is treated as bad credentials and returned as false; any other
                    // HTTP or network error is rethrown to the caller.
                    if ((wex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        return false;
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Neither Logout nor Forget sends a request or clears authResponse, so later calls keep
        /// using the stored token.
        /// </summary>
        public bool Logout()
        {
            return true;
        }

        public bool Forget()
        {
            return true;
        }

        public IPageResponse<IOrder> GetOrders(PageQuery pageQuery, FilterQuery filterQuery, int orderStatusId)
        {
            // Zero means no status filter; any other id is added to the FilterQuery passed in, so
            // the caller's object is changed.
            if (orderStatusId != 0)
            {
                filterQuery.Filters.Add(new Filter("status_id", orderStatusId));
            }

            pageQuery.MapToApiProperties<Order>();

            try
            {
                using (var response = Get(this.MakeQuery("orders", pageQuery, filterQuery)).GetResponse())
                {
                    Throttle(response);
                    var result = response.ReadObject<PageResponse<Order>>();
                    // Ids are resolved through the cached lookups, so a page of orders costs at
                    // most one extra request per distinct payment, shipping or currency id; a null
                    // or non-positive id leaves the name unset.
                    foreach (var order in result.List)
                    {
                        if (order.PaymentId != null && order.PaymentId > 0)
                        {
                            order.PaymentForm = GetPayment(order.PaymentId.Value)?.LocaleName;
                        }

                        if (order.ShippingId != null && order.ShippingId > 0)
                        {
                            order.TransportationMethod = GetShipping(order.ShippingId.Value)?.LocaleName;
                        }

                        if (order.CurrencyId != null && order.CurrencyId > 0)
                        {
                            order.Currency = GetCurrency(order.CurrencyId.Value)?.Name;
                        }
                    }

                    return new PageResponse<IOrder>
                    {
                        Count = result.Count,
                        List = result.List.AsEnumerable<IOrder>().ToArray(),
                        Page = result.Page,
                        Pages = result.Pages
                    };
                }
            }
            catch (WebException wex)
            {
                // A 404 from the orders endpoint is turned into an empty single page (Count 0,
                // Page 1, Pages 1); the failed response is still throttled first.
                if (wex.Response is HttpWebResponse httpResponse)
                {
                    Throttle(httpResponse);

                    if (httpResponse.StatusCode == HttpStatusCode.NotFound)
                    {
                        return new PageResponse<IOrder>
                        {
                            Count = 0,
                            List = new Order[0],
                            Page = 1,
                            Pages = 1
                        };
                    }
                }

                throw;
            }
        }

        public IPageResponse<IOrderProduct> GetOrderProducts(string orderId, PageQuery pageQuery)
        {
            var filterQuery = new FilterQuery();
            filterQuery.Filters.Add(new Filter("order_id", orderId));
            var query = this.MakeQuery("order-products", pageQuery, filterQuery);
            using (var response = Get(query).GetResponse())
            {
                Throttle(response);
                var result = response.ReadObject<PageResponse<OrderProduct>>();
                // Each order line triggers its own uncached product lookup, and that lookup also
                // loads the product's stocks when it has options, so one order page can cost many
                // requests.
                result.List.ToList().ForEach(o => o.Ean = GetProductByProductId(Convert.ToString(o.ProductId))?.Ean);
                return new PageResponse<IOrderProduct>
                {
                    Count = result.Count,
                    List = result.List.AsEnumerable<IOrderProduct>().ToArray(),
                    Page = result.Page,
                    Pages = result.Pages
                };
            }
        }

        public IPageResponse<IOrderStatus> GetOrderStatuses(PageQuery pageQuery, FilterQuery filterQuery)
        {
            // Only active statuses are requested, sorted by the API's "order" field; both are
            // appended to the caller's query objects.
            filterQuery.Filters.Add(new Filter("active", "1"));
            pageQuery.Order.Add(new SortOrder("order"));
            using (var response = Get(this.MakeQuery("statuses", pageQuery, filterQuery)).GetResponse())
            {
                Throttle(response);
                var result = response.ReadObject<PageResponse<Status>>();
                return new PageResponse<IOrderStatus>
                {
                    Count = result.Count,
                    List = result.List.AsEnumerable<IOrderStatus>().ToArray(),
                    Page = result.Page,
                    Pages = result.Pages
                };
            }
        }
        
        public IPageResponse<Payment> GetPayments(PageQuery pageQuery, FilterQuery filterQuery)
        {
            pageQuery.MapToApiProperties<Payment>();
            using (var response = Get(this.MakeQuery("payments", pageQuery, filterQuery)).GetResponse())
            {
                Throttle(response);
                return response.ReadObject<PageResponse<Payment>>();
            }
        }

        public IPageResponse<Shipping> GetShippings(PageQuery pageQuery, FilterQuery filterQuery)
        {
            pageQuery.MapToApiProperties<Shipping>();
            using (var response = Get(this.MakeQuery("shippings", pageQuery, filterQuery)).GetResponse())
            {
                Throttle(response);
                return response.ReadObject<PageResponse<Shipping>>();
            }
        }

        /// <summary>
        /// Builds, but does not send, an authorised GET; callers send it with GetResponse and must
        /// dispose the response.
        /// </summary>
        WebRequest Get(string resource)
        {
            if (Url == null)
            {
                throw new InvalidOperationException("Url not set");
            }

            // Any read before a successful Login fails here rather than reaching the server
            // without a token.
            if (authResponse == null)
            {
                throw new InvalidOperationException("Not authenticated");
            }

            var request = WebRequest.Create(string.Format("{0}/webapi/rest/{1}", Url, resource));
            request.Method = "GET";
            request.Headers.Add("Authorization", string.Format("Bearer {0}", authResponse.AccessToken));
            return request;
        }

        WebRequest Put(string resource, object payload)
        {
            if (Url == null)
            {
                throw new InvalidOperationException("Url not set");
            }

            if (authResponse == null)
            {
                throw new InvalidOperationException("Not authenticated");
            }

            // Unlike Get, the body is written while the request is built, so by the time the
            // caller calls GetResponse only the reply is left to read.
            var request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/webapi/rest/{1}", Url, resource));
            request.Method = "PUT";
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", string.Format("Bearer {0}", authResponse.AccessToken));
            if (payload != null)
            {
                string data = payload.WriteObject();

                //We need to count how many bytes we're sending.
                byte[] bytes = Encoding.UTF8.GetBytes(data);
                // Content length must be in bytes, not characters: "ł" is one character but two
                // UTF-8 bytes.
                request.ContentLength = bytes.Length;
                using (var requestStream = request.GetRequestStream())
                {
                    requestStream.Write(bytes, 0, bytes.Length);
                    requestStream.Close();
                }
            }

            return request;
        }

        public IPageResponse<IProduct> GetProducts(string storageId, bool onlyActive, ProductView productView, PageQuery pageQuery, FilterQuery filterQuery)
        {
            if (onlyActive)
            {
                // Activity is read from the pl_PL translation, so products active only under
                // another locale are left out.
                filterQuery.Filters.Add(new Filter("translations.pl_PL.active", 1));
            }

            return GetProducts(productView, pageQuery, filterQuery);
        }

        private IPageResponse<IProduct> GetProducts(ProductView productView, PageQuery pageQuery, FilterQuery filterQuery)
        {
            pageQuery.MapToApiProperties<Product>();
            filterQuery.MapToApiProperties<Product>();

            using (var response = Get(this.MakeQuery("products", pageQuery, filterQuery)).GetResponse())
            {
                Throttle(response);
                var data = response.ReadObject<PageResponse<Product>>();

                // Rows from the products endpoint are parents; VariantCount is the number of their
                // options, not of their stocks.
                foreach (var product in data.List)
                {
                    product.IsVariant = false;
                    product.VariantCount = product.Options.Count;
                }

                // Count, Page and Pages stay those of the products query, so in the two variant
                // views List can hold more rows than the page size.
                switch (productView)
                {
                    case ProductView.ProductsAndVariants:
                        data.List = GetVariants(data.List, true).ToArray();
                        break;
                    case ProductView.VariantsOnly:
                        data.List = GetVariants(data.List, false).ToArray();
                        break;
                    case ProductView.ProductsOnly:
                        break;
                }

                return new PageResponse<IProduct>
                {
                    Count = data.Count,
                    List = data.List,
                    Page = data.Page,
                    Pages = data.Pages
                };
            }
        }

        public IProduct GetProductByCode(string storageId, string code)
        {
            // The server filter narrows the search, then an exact Code match picks the row, since
            // variant expansion adds rows with other codes; only the first page of a default
            // PageQuery is searched.
            return GetProducts(ProductView.ProductsAndVariants, new PageQuery(), new FilterQuery { Filters = { new Filter("stock.code", code) } }).List.FirstOrDefault(o => o.Code == code);
        }

        public IProduct GetProductByEan(string storageId, string ean)
        {
            return GetProducts(ProductView.ProductsAndVariants, new PageQuery(), new FilterQuery { Filters = { new Filter("stock.ean", ean) } }).List.FirstOrDefault(o => o.Ean == ean);
        }

        public IProduct GetProductByProductId(string productId)
        {
            // The same pattern keyed on ProductId; because parent and variants can share a
            // ProductId, the parent, which is added first, is the row returned.
            return GetProducts(ProductView.ProductsAndVariants, new PageQuery(), new FilterQuery { Filters = { new Filter("product_id", productId) } }).List.FirstOrDefault(o => o.ProductId == productId);
        }

        public bool UpdateProductStock(string storageId, string productId, string variantId, string stockId, decimal stock)
        {
            // A non-zero stockId addresses one stock directly; "0" means use the product's main
            // stock. The stockId must parse as an int.
            if (int.Parse(stockId) != 0)
            {
                var productStock = GetProductStock(stockId);
                return UpdateProductStock(productStock, stock);
            }

            // Null is returned as false, meaning no product with that id was found and nothing was
            // sent.
            var product = (Product)GetProductByProductId(productId);
            if (product == null)
            {
                return false;
            }

            return UpdateProductStock(product.ProductStock, stock);
        }
        public bool UpdateProductPrice(string storageId, string productId, string variantId, string stockId, decimal price, decimal vatRate)
        {
            // Same choice of stock as UpdateProductStock, but it sets the retail Price.
            if (int.Parse(stockId) != 0)
            {
                var productStock = GetProductStock(stockId);
                return UpdateProductPrice(productStock, price);
            }

            var product = (Product)GetProductByProductId(productId);
            if (product == null)
            {
                return false;
            }

            return UpdateProductPrice(product.ProductStock, price);
        }

        public bool UpdateProductPrice2(string storageId, string productId, string variantId, string stockId, decimal price, decimal vatRate)
        {
            // Same choice of stock again; this overload writes PriceWholeSale.
            if (int.Parse(stockId) != 0)
            {
                var productStock = GetProductStock(stockId);
                return UpdateProductPrice2(productStock, price);
            }

            var product = (Product)GetProductByProductId(productId);
            if (product == null)
            {
                return false;
            }

            return UpdateProductPrice2(product.ProductStock, price);
        }

        /// <returns>
        /// Połączena lista produktów i wariantów.
        /// Jeżeli product.Options jest zdefiniowane, to produkt jest traktowany jako produkt wariantowy.
        /// Produkty bez product.Options traktowane są jako pojedyncze i nie są wykazywane jako warianty.
        /// </returns>
        private ICollection<Product> GetVariants(ICollection<Product> products, bool includeProduct)
        {
            ICollection<Product> variantProducts = new Collection<Product>();
            foreach (var product in products)
            {
                // A product whose ProductId is already in the result, as a parent or as a variant
                // built earlier, is not expanded a second time.
                if (variantProducts.Any(o => o.ProductId == product.ProductId))
                {
                    //wariant - produkt został już dodany
                    continue;
                }

                if (includeProduct)
                {
                    variantProducts.Add(product);
                }

                if (!product.Options.Any())
                {
                    //produkt nie ma wariantów
                    continue;
                }

                //Wszystkie warianty danego produktu (również te nieaktywne)                            
                foreach (var productStock in GetProductStocksByProductId(product.ProductId))
                {
                    // The parent's own stock is skipped, since the parent row already stands for
                    // it.
                    if (productStock.StockId == product.StockId)
                    {
                        continue;
                    }

                    var newProduct = CreateProductVariant(product, productStock);
                    variantProducts.Add(newProduct);
                }
            }

            return variantProducts;
        }

        Product CreateProductVariant(Product product, ProductStock productStock)
        {
            var nameBuilder = new StringBuilder();
            // For a product "Shirt" with stock options {"3": "7"}, where option 3 is "Size" and
            // value 7 is "M", the name becomes "Shirt (Size: M)"; option keys and values must
            // parse as ints.
            nameBuilder.Append(product.Name + " (");
            var separator = "";
            foreach (var pair in productStock.Options)
            {
                var option = GetOption(int.Parse(pair.Key));
                var optionValue = GetOptionValue(int.Parse(pair.Value));
                nameBuilder.Append(separator + option.Name + ": " + optionValue.Name);
                separator = ", ";
            }

            nameBuilder.Append(")");
            var name = nameBuilder.ToString();

            //ceny wariantów i wyróżnika są takie same
            if (productStock.Price == 0)
            {
                // A variant with no price of its own (0) takes the parent's price; the passed-in
                // stock object itself is changed, and later PUTs of it send these values.
                productStock.Price = product.ProductStock.Price;
            }

            // The wholesale price is always copied from the parent, whatever the variant held.
            productStock.PriceWholeSale = product.ProductStock.PriceWholeSale;

            return new Product
            {
                Code = productStock.Code,
                Ean = productStock.Ean,
                ProductId = productStock.ProductId,
                ProductStock = productStock,
                Translations = new Dictionary<string, Translation>
                {
                    {
                        "pl_PL",
                        new Translation
                        {
                            Active = productStock.Active,
                            Name = name
                        }
                    }
                },
                IsVariant = true,
                VariantCount = 0
            };
        }

        Option GetOption(int optionId)
        {
            return Get("options", optionId, options);
        }

        OptionValue GetOptionValue(int optionValueId)
        {
            return Get("option-values", optionValueId, optionValues);
        }

        Payment GetPayment(int paymentId)
        {
            return Get("payments", paymentId, payments);
        }

        Shipping GetShipping(int shippingId)
        {
            return Get("shippings", shippingId, shippings);
        }

        Currency GetCurrency(int currencyId)
        {
            return Get("currencies", currencyId, currencies);
        }

        /// <summary>
        /// Serves by id from the given cache when possible; otherwise it GETs resource/id and
        /// stores the result, so a second call with the same id sends no request.
        /// </summary>
        T Get<T>(string resource, int id, IDictionary<int, T> cache)
        {
            if (cache.ContainsKey(id))
            {
                return cache[id];
            }

            using (var response = Get(string.Format("{0}/{1}", resource, id)).GetResponse())
            {
                Throttle(response);
                var entity = response.ReadObject<T>();
                cache.Add(id, entity);
                return entity;
            }
        }

        ProductStock GetProductStock(string productStockId)
        {
            // Uncached: every call reads the current stock from the server.
            using (var response = Get("product-stocks/" + productStockId).GetResponse())
            {
                Throttle(response);
                return response.ReadObject<ProductStock>();
            }
        }

        IList<ProductStock> GetProductStocksByProductId(string productId)
        {
            var filterQuery = new FilterQuery();
            filterQuery.Filters.Add(new Filter("product_id", productId));
            var allProductStocks = new List<ProductStock>();

            var pageQuery = new PageQuery
            {
                PageNumber = 1,
                PageSize = 25
            };

            // At most nine pages of 25 are read, so no more than 225 stocks are returned per
            // product; the loop also stops once the reported page count is reached.
            while (pageQuery.PageNumber < 10)
            {
                using (var response = Get(this.MakeQuery("product-stocks", pageQuery, filterQuery)).GetResponse())
                {
                    Throttle(response);
                    var data = response.ReadObject<PageResponse<ProductStock>>();
                    allProductStocks.AddRange(data.List);
                    if (data.Pages <= pageQuery.PageNumber)
                    {
                        break;
                    }
                }

                pageQuery.PageNumber++;
            }

            return allProductStocks;
        }

        // znajdz produkt
        // pobierz dane produktu
        // nadpisz stan/cene
        // prześlij produkt
        bool UpdateProductStock(ProductStock productStock, decimal stock)
        {
            // Stock is held as float, so the new value is compared after the same cast; an equal
            // value counts as success and sends no PUT.
            if (productStock.Stock == (float)stock)
            {
                return true;
            }

            // The whole stock record, with only Stock changed, is sent back as the PUT body.
            productStock.Stock = (float)stock;

            using (var response = (HttpWebResponse)Put(this.MakeQuery("product-stocks/" + productStock.StockId), productStock).GetResponse())
            {
                Throttle(response);
                // Only 200 counts as success; other statuses that the request does not throw for
                // return false.
                return response.StatusCode == HttpStatusCode.OK;
            }
        }

        bool UpdateProductPrice(ProductStock productStock, decimal price)
        {
            // An unchanged price returns true without a request, the same as in the stock update.
            if (productStock.Price == price)
            {
                return true;
            }

            productStock.Price = price;

            using (var response = (HttpWebResponse)Put(this.MakeQuery("product-stocks/" + productStock.StockId), productStock).GetResponse())
            {
                Throttle(response);
                return response.StatusCode == HttpStatusCode.OK;
            }
        }

        bool UpdateProductPrice2(ProductStock productStock, decimal price)
        {
            // Compares and writes PriceWholeSale, leaving Price as read from the server.
            if (productStock.PriceWholeSale == price)
            {
                return true;
            }

            productStock.PriceWholeSale = price;

            using (var response = (HttpWebResponse)Put(this.MakeQuery("product-stocks/" + productStock.StockId), productStock).GetResponse())
            {
                Throttle(response);
                return response.StatusCode == HttpStatusCode.OK;
            }
        }

        /// <summary>
        /// Odczekaj sekundę jeżeli wielkość rzeczywista osiągnie, lub przekroczy maksymalną.
        /// </summary>        
        void Throttle(WebResponse response)
        {
            // Both headers must be present and numeric; with limit 10, a reported call count of 10
            // sleeps one second and 9 does not.
            var limit = int.Parse(response.Headers["X-Shop-Api-Limit"]);
            var calls = int.Parse(response.Headers["X-Shop-Api-Calls"]);
            if (calls >= limit)
            {
                // Thread.Sleep blocks the calling thread, and only one fixed second is waited,
                // however far past the limit the count is.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// No request is made; this API always reports one empty page of storages.
        /// </summary>
        public IPageResponse<IStorage> GetStorages(PageQuery pageQuery, FilterQuery filterQuery)
        {
            return new PageResponse<IStorage>
            {
                Count = 0,
                List = new Storage[0],
                Page = 1,
                Pages = 1
            };
        }

        public bool Diagnostics { get; set; }

        public int Instance { get; set; }
    }
}
