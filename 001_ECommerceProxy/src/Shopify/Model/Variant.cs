/*
 * Data contract for one Shopify product variant as it travels over the wire, mapping the
 * snake_case JSON keys to properties. Ids are kept as strings, while price and stock quantity are
 * decimals; the three option values hold the variant's choices, one per option of its product.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.Shopify.Model
{
    [DataContract]
    public class Variant
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "product_id")]
        public string ProductId { get; set; }

        [DataMember(Name = "price")]
        public decimal Price { get; set; }

        [DataMember(Name = "barcode")]
        public string Barcode { get; set; }

        [DataMember(Name = "inventory_item_id")]
        public string InventoryItemId { get; set; }

        [DataMember(Name = "inventory_quantity")]
        public decimal InventoryQuantity { get; set; }

        [DataMember(Name = "option1")]
        public string Option1 { get; set; }

        [DataMember(Name = "option2")]
        public string Option2 { get; set; }

        [DataMember(Name = "option3")]
        public string Option3 { get; set; }
    }
}
