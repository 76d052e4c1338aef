/*
 * Adapts a remote connector, reached by form-encoded POSTs that return JSON, to the generic order,
 * product, storage and invoice interfaces. Every remote call goes through Post, which sends the
 * token, method name and serialized parameters and deserializes the reply. PostCachable puts a
 * four-hour in-memory cache in front of Post, keyed by token, method and parameters. Orders and
 * invoices are fetched incrementally: each call resumes from a date cursor held in a field and
 * appends new records to lists kept across calls. An error status usually clears those cursors and
 * lists through ResetCache before throwing, and Login has to run first because it sets the token
 * every request carries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Caching;
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;
using WeldeRia.MK.ECommerce.BaseLinker.Model;

namespace WeldeRia.MK.ECommerce.BaseLinker
{
    /// <summary>
    /// Fields below carry state from one call to the next, and only the response cache keys include
    /// the token.
    /// </summary>
    public class BaseLinkerApi : IApi, IApiOrders, IApiProducts, IApiInvoices
    {
        /// <summary>
        /// Lower bound for the next getOrders request. It starts one month before the last reset
        /// and moves to just past the confirm time of the newest order received, so later calls
        /// only ask for newer orders.
        /// </summary>
        private DateTime orderDateConfirmedFrom;
        /// <summary>
        /// Lower bound for the next date-based getInvoices request. It starts three months before
        /// the last reset and moves past the add time of the newest invoice received.
        /// </summary>
        private DateTime invoiceDateFrom;
        /// <summary>
        /// Every order fetched since the last reset, in the order received. GetOrders appends to it
        /// and GetOrderProducts searches it without a remote call.
        /// </summary>
        private List<Order> orders;
        /// <summary>
        /// Null means not loaded yet. The Storages property fills it on first use, and ResetCache
        /// sets it back to null to force a reload.
        /// </summary>
        private List<Storage> storages;
        /// <summary>
        /// Null until the Inventories property first loads it. ResetCache does not clear it.
        /// </summary>
        private List<Inventory> inventories;
        /// <summary>
        /// Every invoice fetched by date since the last reset. Single-invoice lookups by id are not
        /// added here.
        /// </summary>
        private List<Invoice> invoices;

        /// <summary>
        /// Holds PostCachable results under string keys, each with a four-hour absolute expiry.
        /// </summary>
        readonly MemoryCache memoryCache;

        public BaseLinkerApi()
        {
            // This setting lives on ServicePointManager, so it applies to every HttpWebRequest the
            // process makes afterwards, not only the ones made here.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            memoryCache = new MemoryCache(nameof(BaseLinkerApi));

            // Sets the starting cursors and empty lists. Without it orders and invoices would be
            // null and the first AddRange would throw.
            ResetCache();
        }

        /// <summary>
        /// Holds the value Login received as userLogin. Post sends it as the "token" form field on
        /// every request.
        /// </summary>
        protected string Token { get; private set; }

        #region IApi

        public int Instance { get; set; }
        /// <summary>
        /// Returns a fixed endpoint, and any value assigned through the setter is ignored.
        /// </summary>
        public string Url
        {
            get { return "https://api.baselinker.com/connector.php"; }
            set { /*Nothing*/ }
        }
        /// <summary>
        /// Builds a new, empty collection on each read, so changes made to a returned collection
        /// are not kept.
        /// </summary>
        public FormattersCollection Formatters => new FormattersCollection();
        public bool Diagnostics { get; set; }

        private void ResetCache()
        {
            // Both windows are measured from the moment of the reset. A reset therefore moves the
            // order window to one month back and the invoice window to three months back from now.
            orderDateConfirmedFrom = System.DateTime.Now.AddMonths(-1);
            invoiceDateFrom = System.DateTime.Now.AddMonths(-3);

            orders = new List<Order>();
            // Storages are reloaded lazily on the next use. Orders and invoices get fresh empty
            // lists rather than null, so the AddRange calls keep working.
            storages = null;
            invoices = new List<Invoice>();
        }

        #endregion IApi

        #region IApiOrders

        /// <summary>
        /// Works only from orders GetOrders has already cached, so it returns nothing for an order
        /// that has not been fetched yet. LastOrDefault picks the most recently appended copy if an
        /// order arrived twice, and an unknown id yields an empty list rather than null.
        /// </summary>
        public IPageResponse<IOrderProduct> GetOrderProducts(string orderId, PageQuery pageQuery)
        {
            return new PageResponse<IOrderProduct>(pageQuery, orders.LastOrDefault(o => o.OrderId == orderId)?.Products ?? new List<OrderProduct>());
        }

        /// <summary>
        /// Requests pages of orders from the stored cursor until a page holds fewer than 100
        /// orders, appending each page to the cached list. It then returns the whole accumulated
        /// list filtered by status, where an orderStatusId of 0 means all statuses.
        /// </summary>
        public IPageResponse<IOrder> GetOrders(PageQuery pageQuery, FilterQuery filterQuery, int orderStatusId)
        {
            var request = new GetOrdersRequest { DateConfirmedFrom = orderDateConfirmedFrom.ToUnixTimestamp() };

            OrderList response;

            do
            {
                // With Diagnostics on, each raw page is also saved to a file named after the
                // current tick count, so successive pages get separate files.
                string saveResponseToFile = null;

                if (Diagnostics)
                {
                    saveResponseToFile = $"C:\\MK\\Raporty\\BaseLinker-Orders-{DateTime.Now.Ticks}.json";
                }

                response = Post<OrderList>("getOrders", request, saveResponseToFile);

                // Any status other than SUCCESS clears the cursors and cached lists before
                // throwing. The next call then starts over from a one-month window with an empty
                // list.
                switch (response.Status)
                {
                    case "SUCCESS":
                        break;
                    case "ERROR":
                        ResetCache();
                        throw new ECommerceException(response.ErrorCode, new Exception(response.ErrorMessage));
                    default:
                        ResetCache();
                        throw new ECommerceException(response.ErrorCode, new Exception(response.ErrorMessage));
                }

                orders.AddRange(response.Orders);

                // The cursor moves to one unit past the confirm time of the last order in the
                // page. For example, a last DateConfirmed of 1000 makes the next request start at
                // 1001, so that order is not fetched again on this or later calls.
                if (response.Orders.Any())
                {
                    orderDateConfirmedFrom = (response.Orders.Last().DateConfirmed + 1).UnixTimeStampToDateTime();
                    request.DateConfirmedFrom = orderDateConfirmedFrom.ToUnixTimestamp();
                }
            } while (response.Orders.Count >= 100);

            // The result holds every order accumulated since the last reset, not only those
            // fetched by this call.
            return new PageResponse<IOrder>(pageQuery, orders.Where(o => orderStatusId == 0 || o.OrderStatusId == orderStatusId));
        }

        /// <summary>
        /// Fetches the status list in one call with no parameters. Unlike most other calls here, an
        /// error status throws without calling ResetCache.
        /// </summary>
        public IPageResponse<IOrderStatus> GetOrderStatuses(PageQuery pageQuery, FilterQuery filterQuery)
        {
            OrderStatusList result = Post<OrderStatusList>("getOrderStatusList", null);

            switch (result.Status)
            {
                case "SUCCESS":
                    return new PageResponse<IOrderStatus>(pageQuery, result.Statuses);
                case "ERROR":
                    throw new ECommerceException(result.ErrorCode, new Exception(result.ErrorMessage));
                default:
                    throw new ECommerceException(result.ErrorCode, new Exception(result.ErrorMessage));
            }
        }

        #endregion IApiOrders

        #region IApiProducts

        /// <summary>
        /// With an empty storageId, each known storage is searched in turn and the first hit wins;
        /// null comes back if nothing matches or no storage list is available. With a storageId,
        /// the "Product.Code" mapping decides whether the code is matched as a SKU or as a product
        /// id.
        /// </summary>
        public IProduct GetProductByCode(string storageId, string code)
        {
            if (string.IsNullOrEmpty(storageId))
            {
                // This local copy shadows the field and goes through the Storages property, which
                // loads the list on first use.
                var storages = Storages;

                if (storages != null)
                {
                    foreach (var storage in storages)
                    {
                        var product = GetProductByCode(storage.StorageId, code);

                        if (product != null)
                        {
                            return product;
                        }
                    }
                }

                return null;
            }

            // The "Sku" mapping makes this a cached lookup across products and variants, where the
            // SKU is compared locally. Any other mapping value sends the code to the server as a
            // product-id filter, without the cache.
            switch (Mapper.Instance.GetProperty("Product.Code"))
            {
                case "Sku":
                    {
                        var result = GetProducts(storageId, false, ProductView.ProductsAndVariants, new PageQuery { PageSize = 10000 }, new FilterQuery("Sku", code), true);

                        return result.List.FirstOrDefault();
                    }
                default:
                    {
                        // The product-id filter is sent to the server in every view, so only
                        // matching products come back, together with their variants.
                        var result = GetProducts(storageId, false, ProductView.ProductsAndVariants, new PageQuery(), new FilterQuery("ProductId", code));

                        return result.List.FirstOrDefault();
                    }
            }
        }

        /// <summary>
        /// With an empty storageId, each known storage is searched in turn and the first product
        /// found is returned. Otherwise this is a single cached lookup in the given storage.
        /// </summary>
        public IProduct GetProductByEan(string storageId, string ean)
        {
            if (string.IsNullOrEmpty(storageId))
            {
                var storages = Storages;

                if (storages != null)
                {
                    foreach (var storage in storages)
                    {
                        var product = GetProductByEan(storage.StorageId, ean);

                        if (product != null)
                        {
                            return product;
                        }
                    }
                }

                return null;
            }

            // In this view GetProducts does not send the EAN to the server. It fetches the
            // storage's list and compares the EAN locally against products and variants, and the
            // cache lets repeated lookups reuse those downloads.
            var result = GetProducts(storageId, false, ProductView.ProductsAndVariants, new PageQuery(), new FilterQuery("Ean", ean), true);

            return result.List.FirstOrDefault();
        }

        /// <summary>
        /// Makes one getInventoryProductsList call with no paging, then a single getProductsData
        /// call for the returned ids, passing the inventory id as StorageId. Those detail records
        /// are then shaped by productView.
        /// </summary>
        public IPageResponse<IProduct> GetInventoryProductsList(string inventoryId, bool onlyActive, ProductView productView, PageQuery pageQuery, FilterQuery filterQuery)
        {
            var request = new GetInventoryProductsListRequest { InventoryId = inventoryId };

            if (onlyActive)
            {
                request.FilterAvailable = 1;
            }

            // Only Ean, Name, Sku and ProductId map to request fields. Other fields are ignored,
            // and if the same field appears twice the later value wins.
            foreach (var filter in filterQuery.Filters)
            {
                switch (filter.Field)
                {
                    case "Ean":
                        request.FilterEan = Convert.ToString(filter.Value);
                        break;
                    case "Name":
                        request.FilterName = Convert.ToString(filter.Value);
                        break;
                    case "Sku":
                        request.FilterSku = Convert.ToString(filter.Value);
                        break;
                    case "ProductId":
                        request.FilterId = Convert.ToString(filter.Value);
                        break;
                }
            }

            var result = Post<InventoryProductList>("getInventoryProductsList", request);

            switch (result.Status)
            {
                case "SUCCESS":
                    {
                        switch (productView)
                        {
                            case ProductView.ProductsOnly:
                                {
                                    //get simple products
                                    if (!result.Products.Any())
                                    {
                                        // An empty summary list is returned as is, which skips a
                                        // getProductsData call that would have no ids.
                                        return new PageResponse<IProduct>(pageQuery, result.Products);
                                    }

                                    // The ids come from the page response's List rather than from
                                    // the raw result. That List is then replaced with the detailed
                                    // records.
                                    var productsPageResult = new PageResponse<IProduct>(pageQuery, result.Products);

                                    var getProductsDataRequest = new GetProductsDataRequest
                                    {
                                        StorageId = inventoryId,
                                        Products = productsPageResult.List.Select(o => o.ProductId).ToList()
                                    };

                                    var productsDataResult = Post<ProductsDataList>("getProductsData", getProductsDataRequest);

                                    List<IProduct> products = new List<IProduct>();

                                    foreach (var productsData in productsDataResult.Products.Values)
                                    {
                                        // Each detail record is stamped with the inventory it came
                                        // from. Records appear in the order the response's
                                        // Products dictionary enumerates its values.
                                        productsData.StorageId = inventoryId;
                                        products.Add(productsData);
                                    }

                                    productsPageResult.List = products.ToArray();

                                    return productsPageResult;
                                }
                            case ProductView.ProductsAndVariants:
                                {
                                    //get products with their variants
                                    if (!result.Products.Any())
                                    {
                                        return new PageResponse<IProduct>(pageQuery, result.Products);
                                    }

                                    var productsPageResult = new PageResponse<IProduct>(pageQuery, result.Products);

                                    var getProductsDataRequest = new GetProductsDataRequest
                                    {
                                        StorageId = inventoryId,
                                        Products = productsPageResult.List.Select(o => o.ProductId).ToList()
                                    };

                                    var productsDataResult = Post<ProductsDataList>("getProductsData", getProductsDataRequest);

                                    List<IProduct> products = new List<IProduct>();

                                    foreach (var productsData in productsDataResult.Products.Values)
                                    {
                                        productsData.StorageId = inventoryId;
                                        products.Add(productsData);

                                        // Each product is followed directly by its variants,
                                        // giving one flat list of both.
                                        foreach (var variant in productsData.Variants)
                                        {
                                            variant.StorageId = inventoryId;
                                            products.Add(variant);
                                        }
                                    }

                                    productsPageResult.List = products.ToArray();

                                    return productsPageResult;
                                }
                            case ProductView.VariantsOnly:
                                {
                                    //get only variants

                                    if (!result.Products.Any())
                                    {
                                        return new PageResponse<IProduct>(pageQuery, result.Products);
                                    }

                                    // This view takes the ids straight from the raw summary list.
                                    // Products without variants contribute nothing to the result.
                                    var getProductsDataRequest = new GetProductsDataRequest
                                    {
                                        StorageId = inventoryId,
                                        Products = result.Products.Select(o => o.ProductId).ToList()
                                    };

                                    var productsDataResult = Post<ProductsDataList>("getProductsData", getProductsDataRequest);

                                    List<IProduct> products = new List<IProduct>();

                                    foreach (var productsData in productsDataResult.Products.Values)
                                    {
                                        foreach (var variant in productsData.Variants)
                                        {
                                            variant.StorageId = inventoryId;
                                            products.Add(variant);
                                        }
                                    }

                                    return new PageResponse<IProduct>(pageQuery, products);
                                }
                            default:
                                throw new ArgumentOutOfRangeException(nameof(productView), $"{productView} is not valid {nameof(ProductView)}");
                        }
                    }
                case "ERROR":
                    ResetCache();
                    throw new ECommerceException(result.ErrorCode, new Exception(result.ErrorMessage));
                default:
                    ResetCache();
                    throw new ECommerceException(result.ErrorCode, new Exception(result.ErrorMessage));
            }
        }

        public IPageResponse<IProduct> GetProducts(string storageId, bool onlyActive, ProductView productView, PageQuery pageQuery, FilterQuery filterQuery)
        {
            return GetProducts(storageId, onlyActive, productView, pageQuery, filterQuery, false);
        }

        /// <summary>
        /// Pages through getProductsList 1000 at a time, then loads detail records in groups
        /// produced by ChunkBy(1000) and shapes them by productView. With useCache, every page and
        /// detail request can be answered from memory for up to four hours.
        /// </summary>
        public IPageResponse<IProduct> GetProducts(string storageId, bool onlyActive, ProductView productView, PageQuery pageQuery, FilterQuery filterQuery, bool useCache)
        {
            var request = new GetProductsListRequest
            {
                StorageId = storageId,
                Page = 1,
            };

            if (onlyActive)
            {
                request.FilterAvailable = 1;
            }

            // Name and ProductId are always sent to the server. Ean and Sku are sent only in
            // ProductsOnly; in the other views the continue skips to the next filter, and
            // ProductsAndVariants applies them locally to the detail records instead.
            foreach (var filter in filterQuery.Filters)
            {
                switch (filter.Field)
                {
                    case "Ean":
                        {
                            if (productView != ProductView.ProductsOnly)
                            {
                                continue;
                            }

                            request.FilterEan = Convert.ToString(filter.Value);
                            break;
                        }
                    case "Name":
                        request.FilterName = Convert.ToString(filter.Value);
                        break;
                    case "Sku":
                        {
                            if (productView != ProductView.ProductsOnly)
                            {
                                continue;
                            }

                            request.FilterSku = Convert.ToString(filter.Value);
                            break;
                        }
                    case "ProductId":
                        request.FilterId = Convert.ToString(filter.Value);
                        break;
                }
            }


            ProductList result = null;
            ProductList productListResponse;
            do
            {
                productListResponse = null;

                // The request is reserialized for each page with its new page number, so every
                // page gets its own cache key.
                productListResponse = PostCachable<ProductList>("getProductsList", useCache, request);

                // The first page becomes the accumulator. Later pages are merged in with Union,
                // which drops items already present under Product's equality.
                if (result == null)
                {
                    result = productListResponse;
                }
                else
                {
                    result.Products = new List<Product>(result.Products.Union(productListResponse.Products));
                }

                // The status is checked only after the page has been merged. An error still clears
                // the caches and throws, so that merge is discarded.
                switch (productListResponse.Status)
                {
                    case "SUCCESS":
                        break;
                    case "ERROR":
                        ResetCache();
                        throw new ECommerceException(productListResponse.ErrorCode, new Exception(productListResponse.ErrorMessage));
                    default:
                        ResetCache();
                        throw new ECommerceException(productListResponse.ErrorCode, new Exception(productListResponse.ErrorMessage));
                }

                // A page shorter than 1000 ends the loop. For example, 2500 matching products take
                // three requests, returning 1000, 1000 and then 500.
                if (productListResponse.Products.Count < 1000)
                {
                    break;
                }

                request.Page++;

            } while (true);

            switch (productView)
            {
                case ProductView.ProductsOnly:
                    {
                        //get simple products
                        if (!result.Products.Any())
                        {
                            return new PageResponse<IProduct>(pageQuery, result.Products);
                        }

                        var productsPageResult = new PageResponse<IProduct>(pageQuery, result.Products);

                        var products = new List<IProduct>();

                        // The detail requests are split into groups from ChunkBy(1000), and each
                        // group is cached under its own id list.
                        foreach (var productsPage in productsPageResult.List.ChunkBy(1000))
                        {
                            var getProductsDataRequest = new GetProductsDataRequest
                            {
                                StorageId = storageId,
                                Products = productsPage.Select(o => o.ProductId).ToList()
                            };

                            var productsDataResult = PostCachable<ProductsDataList>("getProductsData", useCache, getProductsDataRequest);

                            foreach (var productsData in productsDataResult.Products.Values)
                            {
                                productsData.StorageId = storageId;
                                products.Add(productsData);
                            }
                        }

                        productsPageResult.List = products.ToArray();

                        return productsPageResult;
                    }
                case ProductView.ProductsAndVariants:
                    {
                        //get products with their variants, filtered by EAN and SKU

                        if (!result.Products.Any())
                        {
                            return new PageResponse<IProduct>(pageQuery, result.Products);
                        }

                        List<IProduct> products = new List<IProduct>();

                        foreach (var productsPage in result.Products.ChunkBy(1000))
                        {
                            var getProductsDataRequest = new GetProductsDataRequest
                            {
                                StorageId = storageId,
                                Products = productsPage.Select(o => o.ProductId).ToList()
                            };

                            var productsDataResult = PostCachable<ProductsDataList>("getProductsData", useCache, getProductsDataRequest);

                            foreach (var productsData in productsDataResult.Products.Values)
                            {
                                productsData.StorageId = storageId;
                                products.Add(productsData);

                                foreach (var variant in productsData.Variants)
                                {
                                    variant.StorageId = storageId;
                                    products.Add(variant);
                                }

                                // After each product and its variants are added, the whole
                                // accumulated list is narrowed by the Ean filter, and by the Sku
                                // filter only when "Product.Code" maps to "Sku". Items from
                                // earlier products that do not match are therefore dropped as
                                // well.
                                foreach (var filter in filterQuery.Filters)
                                {
                                    switch (filter.Field)
                                    {
                                        case "Ean":
                                            {
                                                var ean = Convert.ToString(filter.Value);
                                                products = products.Where(o => o.Ean == ean).ToList();
                                                break;
                                            }
                                        case "Sku":
                                            {
                                                if (Mapper.Instance.GetProperty("Product.Code") == "Sku")
                                                {
                                                    var sku = Convert.ToString(filter.Value);
                                                    products = products.Where(o => o.Code == sku).ToList();
                                                }
                                                break;
                                            }
                                    }
                                }

                                // With an EAN or SKU filter, the first product whose data produces
                                // a match ends the search. Later products and later groups are
                                // never requested, and with no match the list ends up empty.
                                if (products.Any() && filterQuery.Filters.Any(o => o.Field == "Ean" || o.Field == "Sku"))
                                {
                                    return new PageResponse<IProduct>(pageQuery, products);
                                }
                            }


                        }

                        // Without EAN or SKU filters, this returns every product followed by its
                        // variants from all groups.
                        return new PageResponse<IProduct>(pageQuery, products);
                    }
                case ProductView.VariantsOnly:
                    {
                        //get only variants

                        if (!result.Products.Any())
                        {
                            return new PageResponse<IProduct>(pageQuery, result.Products);
                        }

                        List<IProduct> products = new List<IProduct>();

                        foreach (var productsPage in result.Products.ChunkBy(1000))
                        {
                            var getProductsDataRequest = new GetProductsDataRequest
                            {
                                StorageId = storageId,
                                Products = productsPage.Select(o => o.ProductId).ToList()
                            };

                            var productsDataResult = PostCachable<ProductsDataList>("getProductsData", useCache, getProductsDataRequest);

                            // Only variants are collected here, and each is stamped with the
                            // storage it was requested from.
                            foreach (var productsData in productsDataResult.Products.Values)
                            {
                                foreach (var variant in productsData.Variants)
                                {
                                    variant.StorageId = storageId;
                                    products.Add(variant);
                                }
                            }
                        }

                        return new PageResponse<IProduct>(pageQuery, products);
                    }
                default:
                    throw new ArgumentOutOfRangeException(nameof(productView), $"{productView} is not valid {nameof(ProductView)}");
            }
        }

        /// <summary>
        /// The list comes from the lazy Storages property. If it is null, the caches are cleared
        /// and a generic ECommerceException is thrown.
        /// </summary>
        public IPageResponse<IStorage> GetStorages(PageQuery pageQuery, FilterQuery filterQuery)
        {
            var storages = Storages;

            if (storages == null)
            {
                ResetCache();
                throw new ECommerceException("ERROR");
            }

            return new PageResponse<IStorage>(pageQuery, storages);
        }

        #endregion

        #region Common
        /// <summary>
        /// Stores userLogin as the token, then checks it by fetching the order statuses. Any
        /// exception turns into false, and the token stays set even then.
        /// </summary>
        public bool Login(string userLogin, string password)
        {
            Token = userLogin;

            try
            {
                GetOrderStatuses(new PageQuery(), new FilterQuery());

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Only the token is cleared. Cached orders, invoices, storages and responses stay in
        /// place.
        /// </summary>
        public bool Logout()
        {
            Token = null;
            return true;
        }

        /// <summary>
        /// Has nothing to clear and always reports success.
        /// </summary>
        public bool Forget()
        {
            return true;
        }

        /// <summary>
        /// Sends one price update. The ids are parsed as integers, so a non-numeric id throws
        /// FormatException, and an empty variantId becomes 0. Convert.ToInt32 rounds the VAT rate
        /// half to even, so 22.5 is sent as 22.
        /// </summary>
        public bool UpdateProductPrice(string storageId, string productId, string variantId, string stockId, decimal price, decimal vatRate)
        {
            var request = new UpdateProductsPricesRequest();

            request.StorageId = storageId;
            request.Products = new[]
            {
                new UpdateProductsPricesRequest.Product()
                {
                    ProductId = Int32.Parse(productId),
                    PriceGross = price,
                    VariantId = string.IsNullOrEmpty(variantId) ? 0 : Int32.Parse(variantId),
                    TaxRate = Convert.ToInt32(vatRate),
                }
            };

            // This is true only for SUCCESS with exactly one product updated. Any other status or
            // counter returns false rather than throwing.
            var result = Post<UpdateProductsPricesResponse>("updateProductsPrices", request);

            return result.Status == "SUCCESS" && result.Counter == 1;
        }

        /// <summary>
        /// Sends one stock update as a row of three strings: product id, variant id, and quantity.
        /// Convert.ToInt32 rounds the quantity half to even, so 4.5 is sent as 4 and 5.5 as 6.
        /// </summary>
        public bool UpdateProductStock(string storageId, string productId, string variantId, string stockId, decimal stock)
        {
            var result = Post<UpdateProductsQuantityResponse>("updateProductsQuantity", new UpdateProductsQuantityRequest
            {
                StorageId = storageId,

                Products = new List<List<string>>
                {
                    new List<string>
                    {
                        productId,
                        string.IsNullOrEmpty(variantId) ? "0" : variantId,
                        Convert.ToString(Convert.ToInt32(stock))
                    }
                }
            });

            // This is true only when the server reports SUCCESS and exactly one product updated.
            return result.Status == "SUCCESS" && result.Counter == 1;
        }

        /// <summary>
        /// Loads the storage list on first use and keeps it until ResetCache sets the field back to
        /// null. An error status clears the caches and throws.
        /// </summary>
        private IList<Storage> Storages
        {
            get
            {
                if (storages == null)
                {
                    var request = new GetStorageListRequest();

                    var result = Post<StorageList>("getStoragesList", request);

                    switch (result.Status)
                    {
                        case "SUCCESS":
                            storages = new List<Storage>(result.Storages);
                            break;
                        case "ERROR":
                            ResetCache();
                            throw new ECommerceException(result.ErrorCode + ": " + result.ErrorMessage);
                        default:
                            ResetCache();
                            throw new ECommerceException(result.ErrorCode + ": " + result.ErrorMessage);
                    }
                }

                return storages;
            }
        }

        /// <summary>
        /// Loads the inventory list on first use. Once loaded it stays for the life of the
        /// instance, because ResetCache does not clear this field.
        /// </summary>
        private IList<Inventory> Inventories
        {
            get
            {
                if (inventories == null)
                {
                    var request = new GetInventoryListRequest();

                    var result = Post<InventoryList>("getInventories", request);

                    switch (result.Status)
                    {
                        case "SUCCESS":
                            inventories = new List<Inventory>(result.Inventories);
                            break;
                        case "ERROR":
                            ResetCache();
                            throw new ECommerceException(result.ErrorCode + ": " + result.ErrorMessage);
                        default:
                            ResetCache();
                            throw new ECommerceException(result.ErrorCode + ": " + result.ErrorMessage);
                    }
                }

                return inventories;
            }
        }

        /// <summary>
        /// The key joins the token, method name and serialized parameters, so the same request
        /// under another token is cached separately. Only successful responses are stored, and each
        /// expires four hours after insertion.
        /// </summary>
        private T PostCachable<T>(string method, bool useCache, object parameters)
        {
            var key = Token + ":" + method + (parameters != null ? ":" + parameters.WriteObject() : "");

            if (useCache)
            {
                var content = memoryCache.GetCacheItem(key);

                if (content != null)
                {
                    return (T)content.Value;
                }
            }

            var result = Post<T>(method, parameters);

            // If T does not derive from Response, the "as" cast yields null and nothing is cached.
            // MemoryCache.Add leaves an existing entry under the same key in place.
            if (useCache && (result as Response)?.Status == "SUCCESS")
            {
                memoryCache.Add(new CacheItem(key, result), new CacheItemPolicy() { AbsoluteExpiration = new DateTimeOffset(DateTime.UtcNow.AddHours(4)) });
            }

            return result;
        }

        /// <summary>
        /// Creates a new HTTP request per call and sends token, method and optional serialized
        /// parameters as a URL-encoded form body. It then deserializes the reply into T, optionally
        /// saving the raw response to a file.
        /// </summary>
        private T Post<T>(string method, object parameters, string saveResponseToFile = null)
        {
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }

            var request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            // ParseQueryString on an empty string returns a collection whose ToString produces
            // URL-encoded name=value pairs joined by ampersands. That output is used as the form
            // body.
            var data = System.Web.HttpUtility.ParseQueryString(string.Empty);
            data.Add("token", Token);
            data.Add("method", method);

            if (parameters != null)
            {
                data.Add("parameters", parameters.WriteObject());
            }

            request.WithContent(data.ToString());

            return request.GetResponse().ReadObject<T>(saveResponseToFile);
        }
        #endregion

        /// <summary>
        /// Normally pages through invoices by date from the stored cursor, caching each page. An
        /// invoice_id filter instead requests that one invoice with no date bound and returns it
        /// without caching. Correction invoices get the original invoice's items appended with
        /// negated prices.
        /// </summary>
        public IPageResponse<IInvoice> GetInvoices(PageQuery pageQuery, FilterQuery filterQuery)
        {
            bool stop = false;

            var request = new GetInvoicesRequest();

            // The date bound is left off for id lookups so that an invoice older than the window
            // can still be found.
            if (!filterQuery.Filters.Any(o => o.Field == "invoice_id"))
            {
                request.DateFrom = invoiceDateFrom.ToUnixTimestamp();
            }

            request.GetGovernmentData = true;

            foreach (var filter in filterQuery.Filters)
            {
                switch (filter.Field)
                {
                    case "invoice_id":
                        request.InvoiceId = Convert.ToInt32(filter.Value);
                        stop = true;
                        break;
                }
            }

            InvoiceList response;
            do
            {
                response = Post<InvoiceList>("getInvoices", request);

                switch (response.Status)
                {
                    case "SUCCESS":
                        // For each correction that points at another invoice, the original is
                        // taken from the cached invoices, then from the current page, then from a
                        // separate by-id request that runs this method again. Its items are
                        // appended to the correction with gross and net prices negated and the
                        // same quantity; for example, an original line of 2 at 100 gross is added
                        // as 2 at -100.
                        foreach (var correctionInvoice in response.Invoices.Where(o => o.CorrectingItems && o.CorrectingToInvoiceId != 0))
                        {
                            var invoice = invoices.FirstOrDefault(o => o.InvoiceId == correctionInvoice.CorrectingToInvoiceId) ?? response.Invoices.FirstOrDefault(o => o.InvoiceId == correctionInvoice.CorrectingToInvoiceId) ?? GetInvoices(new PageQuery(1, 100), new FilterQuery("invoice_id", correctionInvoice.CorrectingToInvoiceId)).List.FirstOrDefault() as Invoice;

                            if (invoice != null)
                            {
                                var itemsToCorrect = invoice.Items.Select(o => new InvoiceItem
                                {
                                    Ean = o.Ean,
                                    Name = o.Name,
                                    PriceGross = -o.PriceGross,
                                    PriceNet = -o.PriceNet,
                                    Quantity = o.Quantity,
                                    Sku = o.Sku,
                                    TaxRate = o.TaxRate
                                });

                                var items = correctionInvoice.Items.ToList();

                                items.AddRange(itemsToCorrect);

                                correctionInvoice.Items = items.ToArray();
                                // The total is recomputed from the tax summary lines' gross
                                // amounts, not from the merged item list.
                                correctionInvoice.Total = correctionInvoice.TaxSummaryLines.Sum(o => o.Gross);
                            }
                        }

                        // A by-id request returns only this response. Nothing is cached and the
                        // cursor does not move.
                        if (stop)
                        {
                            return new PageResponse<IInvoice>(pageQuery, response.Invoices);
                        }

                        invoices.AddRange(response.Invoices);

                        if (response.Invoices.Any())
                        {
                            // The cursor moves one unit past the add time of the last invoice in
                            // the page, so the next page and later calls skip invoices already
                            // seen.
                            invoiceDateFrom = (response.Invoices.Last().DateAddUnixTimeFormat + 1).UnixTimeStampToDateTime();
                            request.DateFrom = invoiceDateFrom.ToUnixTimestamp();
                        }

                        break;
                    case "ERROR":
                        ResetCache();
                        throw new ECommerceException(response.ErrorCode + ": " + response.ErrorMessage);
                    default:
                        ResetCache();
                        throw new ECommerceException(response.ErrorCode + ": " + response.ErrorMessage);
                }
            } while (response.Invoices.Count >= 100);

            // The result holds every invoice accumulated since the last reset, not only those
            // fetched by this call.
            return new PageResponse<IInvoice>(pageQuery, invoices);
        }
    }
}
