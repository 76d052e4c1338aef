/*
 * Response envelopes for BaseLinker API calls. Every class derives from Response, so a caller can
 * check Status and the error fields before reading the payload. Each subclass adds its payload
 * under its JSON name. Collections start empty on instances created with new.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.BaseLinker.Model
{
    /// <summary>
    /// Odpowiedź BaseLinkera: status SUCCESS albo ERROR z kodem i opisem błędu
    /// </summary>
    [DataContract]
    public class Response
    {
        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "error_code")]
        public string ErrorCode { get; set; }

        [DataMember(Name = "error_message")]
        public string ErrorMessage { get; set; }
    }

    [DataContract]
    public class OrderList : Response
    {
        [DataMember(Name = "orders")]
        public List<Order> Orders { get; set; } = new List<Order>();
    }

    [DataContract]
    public class OrderStatusList : Response
    {
        [DataMember(Name = "statuses")]
        public List<OrderStatus> Statuses { get; set; } = new List<OrderStatus>();
    }

    [DataContract]
    public class StorageList : Response
    {
        [DataMember(Name = "storages")]
        public List<Storage> Storages { get; set; } = new List<Storage>();
    }

    [DataContract]
    public class InventoryList : Response
    {
        [DataMember(Name = "inventories")]
        public List<Inventory> Inventories { get; set; } = new List<Inventory>();
    }

    [DataContract]
    public class ProductList : Response
    {
        [DataMember(Name = "products")]
        public List<Product> Products { get; set; } = new List<Product>();
    }

    /// <summary>
    /// Produkty katalogu, w odpowiedzi kluczowane identyfikatorem produktu
    /// </summary>
    [DataContract]
    public class InventoryProductList : Response
    {
        [DataMember(Name = "products")]
        public Dictionary<string, Product> ProductsById { get; set; } = new Dictionary<string, Product>();

        /// <summary>
        /// Writes each key into its stored product's ProductId, which changes those objects.
        /// Example: key "512" sets ProductId "512". A new list is built on every read.
        /// </summary>
        public List<Product> Products => ProductsById.Select(o => { o.Value.ProductId = o.Key; return o.Value; }).ToList();
    }

    [DataContract]
    public class ProductsDataList : Response
    {
        /// <summary>
        /// Keyed by product id; unlike InventoryProductList, the key is not copied into the values.
        /// </summary>
        [DataMember(Name = "products")]
        public Dictionary<string, ProductData> Products { get; set; } = new Dictionary<string, ProductData>();
    }

    [DataContract]
    public class UpdateProductsPricesResponse : Response
    {
        [DataMember(Name = "counter")]
        public int Counter { get; set; }
    }

    [DataContract]
    public class UpdateProductsQuantityResponse : Response
    {
        [DataMember(Name = "counter")]
        public int Counter { get; set; }
    }

    [DataContract]
    public class InvoiceList : Response
    {
        [DataMember(Name = "invoices")]
        public List<Invoice> Invoices { get; set; } = new List<Invoice>();
    }
}
