/*
 * Adapts a Shopify store's REST admin API to the generic order, product and storage interfaces.
 * Login must run first, because it builds the HttpClient that every request uses and sets the
 * access token header on it. Public methods build a resource path and queries, then call Get,
 * which calls GetResponse. GetResponse turns a generic PageQuery into a cursor query through the
 * shared PageManager, sends a synchronous GET, throws on failure and pauses at the call limit. Get
 * then records page cursors from the response. List methods request /count first to fill totals
 * and page counts. Raw products, variants and line items become ProductMaterialized entries or
 * enriched LineItems, sometimes at the cost of extra requests.
 */
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;
using WeldeRia.MK.ECommerce.Shopify.Formatters;
using WeldeRia.MK.ECommerce.Shopify.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Caching;
using System.Text.RegularExpressions;
using System.Threading;

namespace WeldeRia.MK.ECommerce.Shopify
{
    public class ShopifyApi: IApi, IApiOrders, IApiProducts, IDisposable
    {
        /// <summary>
        /// Shop base address as normalized by the Url setter; Login appends the admin API path to
        /// it.
        /// </summary>
        private string url;

        /// <summary>
        /// Null until Login runs and again after Dispose; every request path dereferences it, so
        /// Login must come first.
        /// </summary>
        private HttpClient httpClient;

        /// <summary>
        /// Keeps page cursors between calls: Get registers them after each paged response and
        /// GetResponse reads them back when converting a PageQuery, so paging state lives as long
        /// as this instance.
        /// </summary>
        private PageManager pageManager;

        public ShopifyApi()
        {
            // Sets the process-wide protocol for ServicePointManager connections to TLS 1.2, which
            // also affects other HTTP code in the same process.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            pageManager = new PageManager();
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
                if (!string.IsNullOrEmpty(url) && !url.ToLower().StartsWith("https://") && !url.ToLower().StartsWith("http://"))
                {
                    url = "https://" + url;
                }
                if (!url.Contains(".")) url += ".myshopify.com";
            }
        }

        public bool Diagnostics { get; set; }

        public int Instance { get; set; }

        /// <summary>
        /// Builds a new collection on each read; each entry maps a query type to a factory for the
        /// formatter that renders it into the URL.
        /// </summary>
        public FormattersCollection Formatters => new FormattersCollection(new Dictionary<Type, Func<IFormatter>>
        {
            { typeof(Filter), () => { return new FilterFormatter(); } },
            { typeof(FilterQuery), () => { return new FilterQueryFormatter(); } },
            { typeof(QueryParameter), () => { return new QueryParameterFormatter(); } },
            { typeof(ShopifyPageQuery), () => { return new ShopifyPageQueryFormatter(); } },
        });

        public void Dispose()
        {
            if (httpClient != null)
            {
                httpClient.Dispose();
                // Nulling the field makes a second Dispose call do nothing.
                httpClient = null;
            }
        }

        /// <summary>
        /// Does not contact the shop and always returns true; userLogin is ignored and password is
        /// sent as the access token header on every request.
        /// </summary>
        public bool Login(string userLogin, string password)
        {
            var httpClientHandler = new HttpClientHandler();
            {
                httpClientHandler.PreAuthenticate = true;
            }

            httpClient = new HttpClient(httpClientHandler);

            // Relative resources such as "orders.json" resolve against this base, so the trailing
            // slash is needed for them to be appended rather than replace the last path segment.
            httpClient.BaseAddress = new Uri(url + "/admin/api/2020-07/");
            httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            httpClient.DefaultRequestHeaders.Add("X-Shopify-Access-Token", password);

            return true;
        }

        public bool Logout()
        {
            return true;
        }

        public bool Forget()
        {
            return true;
        }

        /// <summary>
        /// Reads the whole order in one request and does not page the fetch itself. Each line item
        /// then costs two more requests in Materialize, so an order with 3 items takes 7 requests.
        /// </summary>
        public IPageResponse<IOrderProduct> GetOrderProducts(string orderId, PageQuery pageQuery)
        {
            var resource = "orders/" + orderId;
            var ordersResponse = Get<OrderResponse>(resource);
            return new PageResponse<IOrderProduct>(pageQuery, ordersResponse.Order.LineItems.Select(o => Materialize(o)));
        }

        public IPageResponse<IOrder> GetOrders(PageQuery pageQuery, FilterQuery filterQuery, int orderStatusId)
        {
            var resource = "orders";

            // An id with no match in the repository means no status parameter is sent at all.
            var orderStatus = OrderStatus.Repository.FirstOrDefault(o => o.Id == orderStatusId);
            QueryParameter orderStatusQueryParameter = null;

            if (orderStatus != null)
            {
                orderStatusQueryParameter = new QueryParameter("status", orderStatus.Code);
            }

            // The count request uses the same filters but no page query, so Count is the total
            // across all pages.
            var orderCount = GetCount(resource, filterQuery, orderStatusQueryParameter);

            pageQuery.MapToApiProperties<Order>();

            var ordersResponse = Get<OrdersResponse>(resource, pageQuery, filterQuery, orderStatusQueryParameter);

            var response = new PageResponse<IOrder>
            {
                Count = orderCount,
                List = ordersResponse.Orders.ToArray()
            };

            response.Page = pageQuery.PageNumber;
            // PageSize must be positive. Example: 101 orders with a page size of 50 give
            // Ceiling(2.02) = 3 pages; the decimal cast keeps the fraction that integer division
            // would drop.
            response.Pages = (int)Math.Ceiling((decimal)orderCount / pageQuery.PageSize);

            return response;
        }

        /// <summary>
        /// Sends no request: the fixed OrderStatus.Repository is passed whole to the PageResponse
        /// constructor along with the page query.
        /// </summary>
        public IPageResponse<IOrderStatus> GetOrderStatuses(PageQuery pageQuery, FilterQuery filterQuery)
        {
            pageQuery.MapToApiProperties<OrderStatus>();
            filterQuery.MapToApiProperties<OrderStatus>();

            return new PageResponse<IOrderStatus>(pageQuery, OrderStatus.Repository);
        }

        public bool SetOrderStatus(string orderId, string orderStatus)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// No storages are exposed: always an empty first and only page.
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

        public IPageResponse<IProduct> GetProducts(string storageId, bool onlyActive, ProductView productView, PageQuery pageQuery, FilterQuery filterQuery)
        {
            var resource = "products";

            // A ProductId filter switches from listing to fetching one product by id.
            var productIdFilter = filterQuery.Filters.FirstOrDefault(o => o.Field == "ProductId");

            if (productIdFilter != null)
            {
                resource = string.Format("products/{0}", productIdFilter.Value);

                // One product comes back in a single response, so paging is pinned to page 1 with
                // a size of 250.
                pageQuery.PageNumber = 1;
                pageQuery.PageSize = 250;

                pageQuery.MapToApiProperties<Product>();

                // The ProductId filter stays in filterQuery and is sent along with the id path.
                var productResponse = Get<ProductResponse>(resource, pageQuery, filterQuery);

                var materializedVariant = Materialize(productResponse.Product, productView).ToArray();

                // Count is the number of materialized entries, so a product with 3 variants viewed
                // as ProductsAndVariants counts 4.
                return new PageResponse<IProduct>
                {
                    Count = materializedVariant.Count(),
                    List = materializedVariant,
                    Page = pageQuery.PageNumber,
                    Pages = 1
                };
            }
            else
            {
                var productsCount = GetCount(resource, filterQuery);

                pageQuery.MapToApiProperties<Product>();

                var productsResponse = Get<ProductsResponse>(resource, pageQuery, filterQuery);

                var response = new PageResponse<IProduct>
                {
                    Count = productsCount,
                    List = productsResponse.Products.SelectMany(o => Materialize(o, productView)).ToArray()
                };

                response.Page = pageQuery.PageNumber;
                response.Pages = (int)Math.Ceiling((decimal)productsCount / pageQuery.PageSize);

                return response;
            }
        }

        /// <summary>
        /// Single point where paging conversion, the request itself, error handling and throttling
        /// happen for every call.
        /// </summary>
        private HttpResponseMessage GetResponse(string resource, params IUrlFormattable[] queries)
        {
            for (int i = 0; i < queries.Count(); i++)
            {
                if (queries[i] is PageQuery)
                {
                    // This base query, built without the page query, is the key the PageManager
                    // looks cursors up by, matching the key Get registers after the response.
                    var restOfQueries = queries.Except(new[] { queries[i] }).ToArray();
                    var hasValidPageQuery = false;
                    // The PageQuery is replaced by the converted query even when no cursor is
                    // known. When one is known, all other queries are dropped and the request
                    // carries only that cursor query.
                    queries[i] = pageManager.ConvertToShopifyPageQuery(this.MakeQuery(resource + ".json", restOfQueries), queries[i] as PageQuery, out hasValidPageQuery);
                    if (hasValidPageQuery)
                    {
                        queries = new[] { queries[i] };
                        break;
                    }
                }
            }

            // Blocks on Result, so calls are synchronous and a transport failure surfaces wrapped
            // in an AggregateException.
            var response = httpClient.GetAsync(this.MakeQuery(resource + ".json", queries)).Result;

            // The message shows the requested path, the reason phrase and the numeric status,
            // ending for example in "-> Not Found #404".
            if (!response.IsSuccessStatusCode)
                throw new ECommerceException(string.Format("{0} -> {1} #{2}", this.MakeQuery(resource + ".json", queries), response.ReasonPhrase, (int)response.StatusCode));

            // Throttling runs only after a successful response, before the caller reads the body.
            Throttle(response);

            return response;
        }

        /// <summary>
        /// Reads the call-limit header, whose values look like "39/40" (calls made, then bucket
        /// size). It sleeps one second for each value at or over the limit and returns at once when
        /// the header is absent.
        /// </summary>
        private void Throttle(HttpResponseMessage response)
        {
            if (!response.Headers.Any(o => o.Key == "X-Shopify-Shop-Api-Call-Limit")) return;

            var apiCallLimits = response.Headers.FirstOrDefault(o => o.Key == "X-Shopify-Shop-Api-Call-Limit");

            foreach (var apiCallLimit in apiCallLimits.Value)
            {
                // Defaults used when a value does not match the pattern: 0 calls against 40 never
                // trigger a sleep.
                var apiLimit = 40;
                var apiCalls = 0;

                var regex = new Regex(@"(?<apiCalls>\d+)\/(?<apiLimit>\d+)");

                var match = regex.Match(apiCallLimit);

                if (match.Success)
                {
                    // Group 0 is the whole match, so the loop starts at 1 and assigns the two
                    // named groups by name, whatever their number.
                    for (int i = 1; i < match.Groups.Count; i++)
                    {
                        var group = match.Groups[i];

                        switch (regex.GroupNameFromNumber(i))
                        {
                            case "apiLimit":
                                apiLimit = int.Parse(group.Value);
                                break;
                            case "apiCalls":
                                apiCalls = int.Parse(group.Value);
                                break;
                        }
                    }
                }
                // E.g. "40/40" sleeps one second; "39/40" returns immediately.
                if (apiCalls >= apiLimit)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        private T Get<T>(string resource)
        {
            return GetResponse(resource).ReadObject<T>();
        }

        /// <summary>
        /// The page query is placed first; Union also drops any repeated query object.
        /// </summary>
        private T Get<T>(string resource, PageQuery pageQuery, params IUrlFormattable[] queries)
        {
            var response = GetResponse(resource, new[] { pageQuery }.Union(queries).ToArray());

            // The key is rebuilt from the queries without the page query, the same key GetResponse
            // used, so cursors found in this response are available to the next page request.
            pageManager.RegisterKnownPages(this.MakeQuery(resource + ".json", queries), pageQuery, response);

            return response.ReadObject<T>();
        }

        /// <summary>
        /// Lazy iterator: ProductsOnly yields the product, VariantsOnly yields each variant, and
        /// ProductsAndVariants yields the product followed by its variants. A product with no
        /// variants under VariantsOnly yields nothing.
        /// </summary>
        private IEnumerable<ProductMaterialized> Materialize(Product product, ProductView productView)
        {
            if (productView == ProductView.ProductsOnly || productView == ProductView.ProductsAndVariants)
            {
                yield return Materialize(product);
            }
            if (productView == ProductView.VariantsOnly || productView == ProductView.ProductsAndVariants)
            {
                foreach (var variant in product.Variants)
                {
                    yield return Materialize(variant, product);
                }
            }
        }

        /// <summary>
        /// Builds the product-level entry. Stock is the sum of variant quantities, e.g. 3 + 5 = 8.
        /// Price is the shared variant price when all variants agree: 10 and 10 give 10, but 10 and
        /// 12, or no variants, give zero. Only the exact status "active" marks it active.
        /// </summary>
        private ProductMaterialized Materialize(Product product)
        {
            return new ProductMaterialized(
                "",
                product.Id,
                null,
                "",
                product.Status == "active",
                product.Title,
                product.Handle,
                "",
                product.Variants.Sum(o => o.InventoryQuantity),
                product.Variants.Select(o => o.Price).Distinct().Count() == 1 ? product.Variants.First().Price : decimal.Zero,
                decimal.Zero,
                false,
                product.Variants.Count);
        }

        /// <summary>
        /// Costs one extra request to load the parent product by id, whose title, handle, status
        /// and option names the variant entry needs.
        /// </summary>
        private ProductMaterialized Materialize(Variant variant)
        {
            var resource = "products/" + variant.ProductId;

            var productResponse = Get<ProductResponse>(resource);

            var product = productResponse?.Product;

            return Materialize(variant, product);
        }

        /// <summary>
        /// Builds a variant entry titled with its options. Take Option1 "Red" and Option2 "XL",
        /// with product options Color at position 1 and Size at 2: "Shirt" becomes "Shirt [Color:
        /// Red, Size: XL]". Empty options, and options with no product option at their position,
        /// are left out. With none left, no brackets are added.
        /// </summary>
        private ProductMaterialized Materialize(Variant variant, Product product)
        {
            var optionsAsString = "";

            var options = new List<string> { variant.Option1, variant.Option2, variant.Option3 };

            for (int i = 0; i < options.Count; i++)
            {
                var option = options[i];
                if (!string.IsNullOrEmpty(option))
                {
                    // Product option positions are 1-based while the list index is 0-based.
                    var productOption = product.Options.FirstOrDefault(o => o.Position == i + 1);
                    if (productOption != null)
                    {
                        if (!string.IsNullOrEmpty(optionsAsString)) optionsAsString += ", ";
                        optionsAsString += productOption.Name + ": " + option;
                    }
                }
            }
            if (!string.IsNullOrEmpty(optionsAsString)) optionsAsString = " [" + optionsAsString + "]";

            return new ProductMaterialized(
                "",
                variant.Id,
                null,
                variant.InventoryItemId,
                product.Status == "active",
                product.Title + optionsAsString,
                product.Handle,
                variant.Barcode,
                variant.InventoryQuantity,
                variant.Price,
                decimal.Zero,
                true,
                0);
        }

        /// <summary>
        /// Mutates and returns the same line item, filling Code from the product handle and Ean
        /// from the variant barcode at the cost of two requests.
        /// </summary>
        private LineItem Materialize(LineItem lineItem)
        {
            var productOrderResponse = Get<ProductResponse>("products/" + lineItem.ProductId);
            lineItem.Code = productOrderResponse.Product.Handle;

            var variantResponse = Get<VariantResponse>("variants/" + lineItem.VariantId);
            lineItem.Ean = variantResponse.Variant.Barcode;

            return lineItem;
        }

        public IProduct GetProductByCode(string storageId, string code)
        {
            var resource = "products";

            // Filters on handle with a default page query; only the first match is used, and it is
            // materialized at product level only.
            var productsResponse = Get<ProductsResponse>(resource, new PageQuery(), new QueryParameter("handle", code));

            var product = productsResponse?.Products?.FirstOrDefault();
            if (product == null) return null;

            return Materialize(product);
        }

        public IProduct GetProductByEan(string storageId, string ean)
        {
            var resource = "variants";

            // Looks up variants by barcode. The first match becomes a variant entry, which loads
            // its parent product with one more request. Returns null when nothing matches.
            var variantsResponse = Get<VariantsResponse>(resource, new PageQuery(), new QueryParameter("barcode", ean));

            var variant = variantsResponse?.Variants?.FirstOrDefault();
            if (variant == null) return null;

            return Materialize(variant);
        }

        public bool UpdateProductStock(string storageId, string productId, string variantId, string stockId, decimal stock)
        {
            throw new NotImplementedException();
        }

        public bool UpdateProductPrice(string storageId, string productId, string variantId, string stockId, decimal price, decimal vatRate)
        {
            throw new NotImplementedException();
        }

        public bool UpdateProductPrice2(string storageId, string productId, string variantId, string stockId, decimal price, decimal vatRate)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Appends "/count", so "orders" requests "orders/count.json" with the same filters and no
        /// page query. A body that reads as null raises ECommerceException.
        /// </summary>
        private int GetCount(string resource, params IUrlFormattable[] queries)
        {
            resource += "/count";
            var countResponse = GetResponse(resource, queries).ReadObject<CountResponse>();
            if (countResponse == null) throw new ECommerceException("Nieprawidłowe dane w zapytaniu do liczby zasobów " + resource);
            return countResponse.Count;
        }
    }
}
