/*
 * A Shopify order line exposed as IOrderProduct. Its tax label and tax amount both come from the
 * tax_lines array. Code and Ean are not data members, so deserialization leaves them unset.
 */
using System.Linq;
using System.Runtime.Serialization;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Shopify.Model
{
    [DataContract]
    public class LineItem : IOrderProduct
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "product_id")]
        public string ProductId { get; set; }

        [DataMember(Name = "variant_id")]
        public string VariantId { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "quantity")]
        public decimal Quantity { get; set; }

        [DataMember(Name = "price")]
        public decimal Price { get; set; }

        [DataMember(Name = "total_discount")]
        public decimal Discount { get; set; }

        [DataMember(Name = "tax_lines")]
        public TaxLine[] TaxLines { get; set; } = new TaxLine[0];

        /// <summary>
        /// Only the first tax line sets the label, with its fractional rate multiplied by 100: 0.23
        /// gives "23%". A line with no tax lines gives "".
        /// </summary>
        public string Tax => TaxLines.Any() ? (TaxLines.First().Rate * 100).ToString("0.##") + "%" : "";

        /// <summary>
        /// Adds up the amounts of all tax lines, so it can cover several taxes while Tax names only
        /// the first rate.
        /// </summary>
        public decimal TaxValue => TaxLines.Sum(o => o.Price);

        /// <summary>
        /// Uchwyt (handle) produktu, uzupełniany z produktu
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Kod kreskowy wariantu, uzupełniany z wariantu
        /// </summary>
        public string Ean { get; set; }

        public string Unit => null;
    }

    [DataContract]
    public class TaxLine
    {
        [DataMember(Name = "rate")]
        public decimal Rate { get; set; }

        [DataMember(Name = "price")]
        public decimal Price { get; set; }
    }
}
