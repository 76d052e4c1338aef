/*
 * Request bodies for BaseLinker API methods; the DataMember names give the JSON parameter names.
 * The classes with no members serialize to an empty object. ProductsFilterRequest holds the
 * filters shared by both product list requests.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.BaseLinker.Model
{
    [DataContract]
    public class GetOrdersRequest
    {
        /// <summary>
        /// Unix timestamp held as a long, like date_confirmed on Order.
        /// </summary>
        [DataMember(Name = "date_confirmed_from")]
        public long DateConfirmedFrom { get; set; }
    }

    [DataContract]
    public class GetStorageListRequest
    {
    }

    [DataContract]
    public class GetInventoryListRequest
    {
    }

    /// <summary>
    /// Filtry list produktów
    /// </summary>
    [DataContract]
    public abstract class ProductsFilterRequest
    {
        /// <summary>
        /// Nullable, so "no value" stays distinct from 0.
        /// </summary>
        [DataMember(Name = "filter_available")]
        public int? FilterAvailable { get; set; }

        [DataMember(Name = "filter_ean")]
        public string FilterEan { get; set; }

        [DataMember(Name = "filter_name")]
        public string FilterName { get; set; }

        [DataMember(Name = "filter_sku")]
        public string FilterSku { get; set; }

        [DataMember(Name = "filter_id")]
        public string FilterId { get; set; }
    }

    [DataContract]
    public class GetProductsListRequest : ProductsFilterRequest
    {
        [DataMember(Name = "storage_id")]
        public string StorageId { get; set; }

        [DataMember(Name = "page")]
        public int Page { get; set; }
    }

    [DataContract]
    public class GetInventoryProductsListRequest : ProductsFilterRequest
    {
        [DataMember(Name = "inventory_id")]
        public string InventoryId { get; set; }
    }

    [DataContract]
    public class GetProductsDataRequest
    {
        [DataMember(Name = "storage_id")]
        public string StorageId { get; set; }

        [DataMember(Name = "products")]
        public List<string> Products { get; set; }
    }

    [DataContract]
    public class UpdateProductsPricesRequest
    {
        [DataMember(Name = "storage_id")]
        public string StorageId { get; set; }

        [DataMember(Name = "products")]
        public Product[] Products { get; set; }

        /// <summary>
        /// Inside this class the nested type hides the model Product. Products here therefore holds
        /// int ids and a whole-number tax rate, not the string ids of the model.
        /// </summary>
        [DataContract]
        public class Product
        {
            [DataMember(Name = "product_id")]
            public int ProductId { get; set; }

            [DataMember(Name = "variant_id")]
            public int VariantId { get; set; }

            [DataMember(Name = "price_brutto")]
            public decimal PriceGross { get; set; }

            /// <summary>
            /// Because this is an int, a fractional rate such as 5.5 cannot be sent here, unlike
            /// the decimal rates read from the API.
            /// </summary>
            [DataMember(Name = "tax_rate")]
            public int TaxRate { get; set; }
        }
    }

    [DataContract]
    public class UpdateProductsQuantityRequest
    {
        [DataMember(Name = "storage_id")]
        public string StorageId { get; set; }

        /// <summary>
        /// [product_id, variant_id, quantity]
        /// </summary>
        [DataMember(Name = "products")]
        public List<List<string>> Products { get; set; }
    }

    [DataContract]
    public class GetInvoicesRequest
    {
        /// <summary>
        /// Both filters are nullable, so either one can be left unset.
        /// </summary>
        [DataMember(Name = "invoice_id")]
        public int? InvoiceId { get; set; }

        [DataMember(Name = "date_from")]
        public long? DateFrom { get; set; }

        /// <summary>
        /// Shares the ksef naming of the ksef_number and ksef_date fields read into Invoice.
        /// </summary>
        [DataMember(Name = "get_ksef_data")]
        public bool GetGovernmentData { get; set; }
    }
}
