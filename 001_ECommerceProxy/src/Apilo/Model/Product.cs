/*
 * Data contracts for Apilo product lists and for the stock and price updates sent back.
 * ProductDetailed fills the IProduct members that Apilo lacks with fixed values: empty storage,
 * variant and stock ids, a zero second price and no variants.
 */
using System.Runtime.Serialization;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Apilo.Model
{
    [DataContract]
    public class ProductsList
    {
        [DataMember(Name = "products")]
        public ProductDetailed[] Products { get; set; } = new ProductDetailed[0];

        [DataMember(Name = "totalCount")]
        public int TotalCount { get; set; }
    }

    [DataContract]
    public class ProductDetailed : IProduct
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        /// <summary>
        /// The numeric id as a string; 42 gives "42".
        /// </summary>
        public string ProductId => Id.ToString();

        public string StorageId => "";

        public string VariantId => "";

        public string StockId => "";

        /// <summary>
        /// 1 - aktywny, 0 - nieaktywny
        /// </summary>
        [DataMember(Name = "status")]
        public int Status { get; set; }

        /// <summary>
        /// Only 1 counts as active; any other value, including unknown ones, reads as inactive.
        /// </summary>
        public bool IsActive => Status == 1;

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "sku")]
        public string Code { get; set; }

        [DataMember(Name = "ean")]
        public string Ean { get; set; }

        /// <summary>
        /// The JSON key quantity maps to Stock.
        /// </summary>
        [DataMember(Name = "quantity")]
        public decimal Stock { get; set; }

        [DataMember(Name = "priceWithTax")]
        public decimal Price { get; set; }

        public decimal Price2 => 0;

        public bool IsVariant => false;

        public int VariantCount => 0;
    }

    [DataContract]
    public class ProductStockUpdate
    {
        /// <summary>
        /// Each update payload pairs a product id with one new value, serialized as id with
        /// quantity or priceWithTax.
        /// </summary>
        [DataMember(Name = "id")]
        public int ProductId { get; set; }

        [DataMember(Name = "quantity")]
        public decimal Quantity { get; set; }
    }

    [DataContract]
    public class ProductPriceUpdate
    {
        [DataMember(Name = "id")]
        public int ProductId { get; set; }

        [DataMember(Name = "priceWithTax")]
        public decimal PriceWithTax { get; set; }
    }

    [DataContract]
    public class ProductPatchResponse
    {
        /// <summary>
        /// Number of changes as reported by the server.
        /// </summary>
        [DataMember(Name = "changes")]
        public int Changes { get; set; }
    }
}
