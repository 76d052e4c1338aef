/*
 * Maps an order line from the legacy API onto IOrderProduct. The API sends net amounts and tax
 * separately, and the gross unit price, the gross total and the tax rate label are derived from
 * them on read.
 */
using WeldeRia.MK.ECommerce.Generic.Model;
using System;
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    [DataContract]
    public class OrderLineItem : IOrderProduct
    {
        [DataMember(Name = "price")]
        public decimal PriceNet { get; set; }

        public decimal Price
        {
            get
            {
                // Gross unit price is the net unit price plus the line's tax spread per unit: net
                // 10, tax 4.60 and quantity 2 give 12.30. Quantity must be non-zero, since decimal
                // division by zero throws DivideByZeroException.
                return PriceNet + (TaxValue / Quantity);
            }
        }

        public decimal Discount { get; set; }

        [DataMember(Name = "quantity")]
        public decimal Quantity { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        public string Code { get; set; }

        [DataMember(Name = "sku")]
        public string Ean { get; set; }

        [DataMember(Name = "tax_class")]
        public string TaxClase { get; set; }

        public string Tax
        {
            get
            {
                // Picks the rate label by checking which rate, applied to the net total and
                // rounded to cents, lands within 0.01 of the tax: net 100 with tax 23 gives "23%",
                // with tax 8 gives "8%". Zero tax gives "0%", any other value an empty string, and
                // 23% is tried first.
                if (TaxValue == decimal.Zero)
                    return "0%";
                else if (Math.Abs(Math.Round(TotalNet * 0.23M, 2) - TaxValue) <= 0.01M)
                    return "23%";
                else if (Math.Abs(Math.Round(TotalNet * 0.08M, 2) - TaxValue) <= 0.01M)
                    return "8%";
                else
                    return "";
            }
        }

        [DataMember(Name = "total_tax")]
        public decimal TaxValue { get; set; }

        public string Unit { get; set; }

        [DataMember(Name = "product_id")]
        public long ProductId { get; set; }

        [DataMember(Name = "meta")]
        public Meta[] Meta { get; set; }

        [DataMember(Name = "total")]
        public decimal TotalNet { get; set; }

        public decimal Total
        {
            get
            {
                // Gross line total, the net total plus tax.
                return TotalNet + TaxValue;
            }
        }
    }
}
