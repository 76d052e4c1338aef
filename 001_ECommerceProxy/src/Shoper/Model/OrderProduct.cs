/*
 * JSON model of one order line that implements IOrderProduct. Price is the gross unit price and
 * TaxRate a percentage, from which the Tax text and the TaxValue amount are derived: price 123,
 * quantity 2 and rate 23 give 246*23/123 = 46.00. Ean has no DataMember and stays null unless code
 * sets it.
 */
using System;
using System.Runtime.Serialization;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Shoper.Model
{
    [DataContract]
    public class OrderProduct : IOrderProduct
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "product_id")]
        public int ProductId { get; set; }

        [DataMember(Name = "stock_id")]
        public int StockId { get; set; }

        /// <summary>
        /// Cena jednostkowa brutto
        /// </summary>
        [DataMember(Name = "price")]
        public decimal Price { get; set; }

        [DataMember(Name = "discount_perc")]
        public decimal Discount { get; set; }

        [DataMember(Name = "quantity")]
        public decimal Quantity { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "code")]
        public string Code { get; set; }

        /// <summary>
        /// Uzupełniany z produktu
        /// </summary>
        public string Ean { get; set; }

        /// <summary>
        /// Stawka VAT w procentach
        /// </summary>
        [DataMember(Name = "tax_value")]
        public decimal TaxRate { get; set; }

        /// <summary>
        /// The "0.##" format drops trailing zeros: 23 gives "23%" and 5.5 gives "5.5%", with the
        /// decimal separator taken from the current culture.
        /// </summary>
        public string Tax => TaxRate.ToString("0.##") + "%";

        /// <summary>
        /// Kwota VAT pozycji, wyliczona z ceny brutto i stawki
        /// </summary>
        public decimal TaxValue => Math.Round(Price * Quantity * TaxRate / (100 + TaxRate), 2);

        [DataMember(Name = "unit")]
        public string Unit { get; set; }
    }
}
