/*
 * Data contract for one invoice line item, as read from the positions array of the invoice JSON.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.Fakturownia.Model
{
    [DataContract]
    public class Position
    {
        [DataMember(Name = "total_price_net")]
        public decimal TotalPriceNet { get; set; }

        [DataMember(Name = "total_price_gross")]
        public decimal TotalPriceGross { get; set; }

        [DataMember(Name = "total_price_tax")]
        public decimal TotalPriceTax { get; set; }

        /// <summary>
        /// Kept as a string because it can hold "zw" as well as numeric rates.
        /// </summary>
        [DataMember(Name = "tax")]
        public string Rate { get; set; }
    }
}
