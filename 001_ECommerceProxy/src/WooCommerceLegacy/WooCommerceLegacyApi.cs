/*
 * Talks to the legacy WooCommerce REST API under /wc-api/v3 and adapts its replies to the generic
 * order, product and storage interfaces. Set Url and call Login first: Login only stores the
 * consumer key and secret, which Authorization turns into a Basic header on every request. Public
 * methods build a resource path and hand it, with paging and filter objects, to Get or Put;
 * MakeQuery joins it under /wc-api/v3, and the request is sent with HttpWebRequest. Paged methods
 * make a count request and a page request and derive the page total from them, and a failing
 * request is rethrown with the server's message when one can be read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;
using WeldeRia.MK.ECommerce.WooCommerceLegacy.Formatters;
using WeldeRia.MK.ECommerce.WooCommerceLegacy.Model;
using IOrder = WeldeRia.MK.ECommerce.Generic.Model.IOrder;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy
{
    public class WooCommerceLegacyApi : IApi, IApiOrders, IApiProducts 
    {
        private string url;
        private string consumerKey;
        private string consumerSecret;

        /// <summary>
        /// Sets the process-wide ServicePointManager protocol list, so creating this object enables
        /// TLS 1.0, 1.1 and 1.2 for every HttpWebRequest in the app domain, not just for this
        /// client.
        /// </summary>
        public WooCommerceLegacyApi()
        {
            ServicePointManager.SecurityProtocol =
                SecurityProtocolType.Tls11 | SecurityProtocolType.Tls | SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Address of the API instance
        /// </summary>
        public string Url
        {
            get => url;
            set
            {
                url = value;
                if (!string.IsNullOrEmpty(url))
                    if (!url.ToLower().StartsWith("https://") && !url.ToLower().StartsWith("http://"))
                    {
                        url = "https://" + url;
                    }
            }
        }

        public bool Diagnostics { get; set; }

        /// <summary>
        /// Identification of the instance at this proxy service
        /// </summary>
        public int Instance { get; set; }

        /// <summary>
        /// Builds a new collection on every read, mapping each query type to a factory for its
        /// formatter.
        /// </summary>
        public FormattersCollection Formatters
        {
            get
            {
                return new FormattersCollection(
                    new Dictionary<Type, Func<IFormatter>>
                    {
                        {typeof(Filter), () => new FilterFormatter()},
                        {typeof(FilterQuery), () => new FilterQueryFormatter()},
                        {typeof(QueryParameter), () => new QueryParameterFormatter()},
                        {typeof(PageQuery), () => new PageQueryFormatter()}
                    });
            }
        }

        /// <summary>
        /// Makes no request: it only keeps the key and secret for the Authorization header and
        /// always reports success, so bad credentials surface on the first real call.
        /// </summary>
        public bool Login(string userLogin, string password)
        {
            consumerKey = userLogin;
            consumerSecret = password;
            return true;
        }

        /// <summary>
        /// Neither Logout nor Forget clears the stored key and secret; both only report success.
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
            // Both queries are prepared against the Order model before they are formatted into the
            // URL.
            pageQuery.MapToApiProperties<Order>();
            filterQuery.MapToApiProperties<Order>();
            var orderUrl = $"/orders";
            QueryParameter statusParameter = null;
            // Status 0 means any status, so no status parameter is sent. An Id that is missing
            // from OrderStatus.Repository also leaves the parameter null, and every status is
            // listed.
            if (orderStatusId != 0)
            {
                var orderStatus = GetOrderStatuses(new PageQuery(), new FilterQuery()).List
                    .Where(o => o.Id == orderStatusId).OfType<OrderStatus>().FirstOrDefault();
                if (orderStatus != null)
                {
                    statusParameter = new QueryParameter("status", orderStatus.Code);
                }
            }
            // The count request gets the filters and the status but not the page, so Total covers
            // all matching orders.
            var orderCount = Get<Count>($"{orderUrl}/count", filterQuery, statusParameter);
            var response = Get<Orders>(orderUrl, filterQuery, pageQuery, statusParameter);
            // Pages rounds up: Total 45 with PageSize 20 gives 2.25, which becomes 3. A PageSize
            // of 0 throws DivideByZeroException from the decimal division.
            return new PageResponse<IOrder>
            {
                Count = orderCount.Total,
                Page = pageQuery.PageNumber,
                Pages = (int) Math.Ceiling((decimal) orderCount.Total / pageQuery.PageSize),
                List = response.Items.ToArray()
            };
        }

        public IPageResponse<IOrderStatus> GetOrderStatuses(PageQuery pageQuery, FilterQuery filterQuery)
        {
            pageQuery.MapToApiProperties<OrderStatus>();
            filterQuery.MapToApiProperties<OrderStatus>();
            // Statuses come from the fixed repository, not from the store, and are wrapped with
            // pageQuery by PageResponse.
            return new PageResponse<IOrderStatus>(pageQuery, OrderStatus.Repository);
        }

        public IPageResponse<IOrderProduct> GetOrderProducts(string orderId, PageQuery pageQuery)
        {
            var url = $"/orders/{orderId}";
            // The whole order is fetched and its line items are wrapped with pageQuery. A null
            // reply passes null line items on to PageResponse.
            var result = Get<OrderSingle>(url, pageQuery);
            var order = result?.Order;
            return new PageResponse<IOrderProduct>(pageQuery, order?.LineItems);
        }

        public IPageResponse<IStorage> GetStorages(PageQuery pageQuery, FilterQuery filterQuery)
        {
            // Returns one empty page without making a request, so callers see no storages.
            return new PageResponse<IStorage>
            {
                Count = 0,
                List = new IStorage[]
                {
                },
                Page = 1,
                Pages = 1
            };
        }

        public IPageResponse<IProduct> GetProducts(string storageId, bool onlyActive, ProductView productView,
            PageQuery pageQuery, FilterQuery filterQuery)
        {
            object productId = null;
            // The ProductId filter is taken out because the product id is only used in the path
            // for VariantsOnly; the other views drop it entirely.
            var productIdFilter =
                filterQuery.Filters.FirstOrDefault(o => o.Field == "ProductId");

            if (productIdFilter != null)
            {
                productId = productIdFilter.Value;
                var filterWithoutProductId = new FilterQuery();

                // Copies every other filter into a new FilterQuery, so removing ProductId doesn't
                // alter the caller's object.
                foreach (var filter in filterQuery.Filters)
                {
                    if (filter.Field != "ProductId")
                        filterWithoutProductId.Filters.Add(new Filter(filter.Field, filter.Operator, filter.Value));
                }
                filterQuery = filterWithoutProductId;
            }
            pageQuery.MapToApiProperties<Product>();
            filterQuery.MapToApiProperties<Product>();
            
            var result = new PageResponse<IProduct>();
            var resource = "/products";
            switch (productView)
            {
                case ProductView.ProductsOnly:
                    var productCount = Get<Count>($"{resource}/count", filterQuery);
                    result.Count = productCount.Total;
                    var products = Get<Products>(resource, filterQuery, pageQuery);
                    result.Page = pageQuery.PageNumber;
                    result.Pages = (int) Math.Ceiling((decimal) result.Count / pageQuery.PageSize);
                    result.List = products.Items.ToArray();
                    break;
                // Count and Pages come from parent products only, while List holds each parent
                // followed by its variants, so a page can hold more than PageSize items.
                case ProductView.ProductsAndVariants:
                    var parentProductCount = Get<Count>($"{resource}/count", filterQuery);
                    result.Count = parentProductCount.Total;
                    var parentProducts = Get<Products>(resource, filterQuery, pageQuery);

                    var productList = new List<IProduct>();

                    foreach (var product in parentProducts.Items.ToArray())
                    {
                        productList.Add(product);
                        productList.AddRange(GetVariants(storageId, product));
                    }
                    result.Page = pageQuery.PageNumber;
                    result.Pages = (int)Math.Ceiling((decimal)result.Count / pageQuery.PageSize);
                    result.List = productList.ToArray();
                    break;
                case ProductView.VariantsOnly:
                    // Without a ProductId filter, or when the product is not returned, the default
                    // PageResponse built above is returned. Otherwise the product's variants are
                    // wrapped with pageQuery.
                    if (productId != null)
                    {
                        resource += $"/{productId}";
                        var parentProduct = Get<ProductSingle>(resource, filterQuery)?.Product;
                        if(parentProduct != null)
                        {
                            var variants = GetVariants(storageId, parentProduct);
                            result = new PageResponse<IProduct>(pageQuery, variants);
                        }
                    }
                    break;
            }
            return result;
        }

        public IProduct GetProductByCode(string storageId, string code)
        {
            return null;
        }

        public IProduct GetProductByEan(string storageId, string ean)
        {
            // Searches the first page with default paging and returns its first product, or null
            // when nothing matches the Ean filter.
            return GetProducts(storageId, false, ProductView.ProductsOnly, new PageQuery(),
                    new FilterQuery("Ean", ean))
                .List.FirstOrDefault();
        }

        public bool UpdateProductStock(string storageId, string productId, string variantId, string stockId, decimal stock)
        {
            // A variation is addressed by its own id in the products path, so variantId wins when
            // it is present. The reply is read as Product but discarded, and failures throw from
            // PutUrl instead of returning false.
            Put<Product>("/products/" + (string.IsNullOrEmpty(variantId) ? productId : variantId), new ProductStockUpdateWrapper()
            {
                Product = new ProductStockUpdate()
                {
                     StockQuantity = stock
                }
            });
            return true;
        }

        public bool UpdateProductPrice(string storageId, string productId, string variantId, string stockId, decimal price,
            decimal vatRate)
        {
            // Uses the same addressing as the stock update, and only regular_price is sent in the
            // body.
            Put<Product>("/products/" + (string.IsNullOrEmpty(variantId) ? productId : variantId), new ProductPriceUpdateWrapper()
            {
                Product = new ProductPriceUpdate()
                {
                    RegularPrice = price
                }
            });
            return true;
        }

        private string Authorization
        {
            // Recomputed on every request as "Basic " followed by the base64 of the UTF-8 text
            // key:secret; for example, key k and secret s encode "k:s".
            get
            {
                // logowanie na podstawie klucza i hasła
                var token = Convert.ToBase64String(Encoding.UTF8.GetBytes(consumerKey+ ":" + consumerSecret));
                return "Basic " + token;
                
            }
        }

        private T Get<T>(string resource, params IUrlFormattable[] formattables)
        {
            // Get and Put both refuse to build a request before Url is set.
            if (Url == null)
                throw new InvalidOperationException("Url not set");
            return GetUrl<T>(MakeQuery(resource, formattables));
        }

        private T GetUrl<T>(string url)
        {
            var webRequest = (HttpWebRequest) WebRequest.Create(url);
            webRequest.Method = "GET";
            webRequest.Headers.Add("Authorization", Authorization);
            // A WebException is first handed to ProcessWebException, which throws a new exception
            // carrying the server's message if it can read one. Otherwise, throw rethrows the
            // original with its stack intact.
            try
            {
                return webRequest.GetResponse().ReadObject<T>(null);
            }
            catch (WebException ex)
            {
                ProcessWebException(ex);
                throw;
            }

        }

        private T Put<T>(string resource, object payload, params IUrlFormattable[] formattables)
        {
            if (Url == null)
                throw new InvalidOperationException("Url not set");
            return PutUrl<T>(MakeQuery(resource, formattables), payload);
        }
        
        private T PutUrl<T>(string url, object payload)
        {
            // The request goes out as POST with _method=PUT appended, asking the server to handle
            // it as a PUT, and the body is the JSON of the wrapper payload.
            var webRequest = (HttpWebRequest)WebRequest.Create(url + "?_method=PUT");
            webRequest.Method = "POST";
            webRequest.ContentType = "application/json";
            webRequest.Headers.Add("Authorization", Authorization);
            // With a null payload, no body is written.
            if (payload != null)
            {
                var json = payload.WriteObject();
                var data = Encoding.UTF8.GetBytes(json);
                // ContentLength is set before the request stream is opened, because HttpWebRequest
                // rejects changes to it after that point.
                webRequest.ContentLength = data.Length;
                using (var stream = webRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                }
            }
            try
            {
                return webRequest.GetResponse().ReadObject<T>(null);
            }
            catch (WebException ex)
            {
                ProcessWebException(ex);
                throw;
            }
        }

        private static void ProcessWebException(WebException ex)
        {
            // Without a response there is nothing to read, so the method returns and the caller
            // rethrows the original exception.
            if (ex.Response != null)
            {
                var responseText = ex.Response.ReadString(null);
                // Tries the single-error shape first and then the errors array, taking the first
                // entry that has a message. The new WebException keeps the original as its inner
                // exception, along with its status and response.
                var error = responseText.ReadObject<Model.Error>();
                if (error != null && error.Message != null)
                {
                    throw new WebException(error.Message, ex, ex.Status, ex.Response);
                }
                var errors = responseText.ReadObject<Errors>();
                if (errors?.Error != null && errors.Error.Any(o => o.Message != null))
                {
                    var message = errors.Error.FirstOrDefault(o => o.Message != null).Message;
                    throw new WebException(message, ex, ex.Status, ex.Response);
                }
            }
        }

        private IEnumerable<IProduct> GetVariants(string storageId, Product product)
        {
            // Each variation becomes a ProductMaterialized with the parent and variation ids as
            // strings and a name such as "Shirt [Large]" built from the parent and variation
            // names. A null stock becomes 0, and unreadable prices become 0.
            return product.Variations.Select(o => new ProductMaterialized(
                    storageId, Convert.ToString(product.ProductId), Convert.ToString(o.VariationId), "0", o.IsActive,
                    product.Name+" ["+o.Name+"]", o.Code, o.Ean, o.Stock ?? 0,
                    ParseDecimal(o.Price), ParseDecimal(o.SalePrice), true))
                .ToArray();
        }

        private decimal ParseDecimal(string text)
        {
            decimal val;
            // Prices are read in the invariant culture with NumberStyles.Number, so "1,234.50"
            // yields 1234.50. Null, empty or unreadable text gives 0 rather than an exception.
            if (decimal.TryParse(text, System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.InvariantCulture, out val))
            {
                return val;
            }
            return decimal.Zero;
        }

        private string MakeQuery(string resource, IUrlFormattable[] formattables)
        {
            // Every resource is placed under /wc-api/v3 of Url, so "/orders" is requested as Url
            // joined with /wc-api/v3/orders, followed by the query built from the formattables.
            var versionString = "/wc-api/v3";
            var uri = Url.Combine(versionString, resource);
            return Extensions.MakeQuery(this, uri, formattables);
        }
    }
}
