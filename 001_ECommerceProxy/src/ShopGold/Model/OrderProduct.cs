/*
 * Maps one order line from ShopGold onto IOrderProduct through DataContract member names. Net and
 * gross final prices are read as they arrive, and the tax amount is derived from their difference.
 * Unit has no DataMember, so the serializer leaves it unset.
 */
using WeldeRia.MK.ECommerce.Generic.Model;
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.ShopGold.Model
{
    [DataContract]
    public class OrderProduct: IOrderProduct
    {
        [DataMember(Name = "orders_products_id")]
        public int Id { get; set; }

        [DataMember(Name = "orders_id")]
        public int OrderId { get; set; }

        [DataMember(Name = "products_id")]
        public int ProductId { get; set; }

        /// <summary>
        /// final_price feeds PriceWithoutTax and final_price_tax feeds Price. TaxValue depends on
        /// this pairing.
        /// </summary>
        [DataMember(Name = "final_price")]
        public decimal PriceWithoutTax { get; set; }

        [DataMember(Name = "final_price_tax")]
        public decimal Price { get; set; }
        [DataMember(Name = "products_discount")]
        public decimal Discount { get; set; }

        [DataMember(Name = "products_quantity")]
        public decimal Quantity { get; set; }

        /// <summary>
        /// nazwa
        /// </summary>
        [DataMember(Name = "products_name")]
        public string Name { get; set; }

        /// <summary>
        /// sku
        /// </summary>
        [DataMember(Name = "products_model")]
        public string Code { get; set; }

        [DataMember(Name = "products_ean")]
        public string Ean { get; set; }

        /// <summary>
        /// Tax is kept as a raw string and does not enter the TaxValue calculation.
        /// </summary>
        [DataMember(Name = "products_tax")]
        public string Tax { get; set; }

        public decimal TaxValue
        {
            get
            {
                // Example: Price 123.00 and PriceWithoutTax 100.00 give TaxValue 23.00. Quantity
                // and Discount are not applied.
                return Price - PriceWithoutTax;
            }
        }

        /// <summary>
        /// Ta wartośc musi być pobrana z produktu
        /// </summary>
        public string Unit { get; set; }
    }
}
