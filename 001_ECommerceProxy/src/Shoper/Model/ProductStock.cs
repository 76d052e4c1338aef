/*
 * JSON model of one stock entry of a product: id, owning product, prices, quantity, activity,
 * codes and the chosen option values.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.Shoper.Model
{
    /// <summary>
    /// Stan magazynowy produktu: główny (extended = 0) albo wariantu
    /// </summary>
    [DataContract]
    public class ProductStock
    {
        [DataMember(Name = "stock_id")]
        public string StockId { get; set; }

        [DataMember(Name = "product_id")]
        public string ProductId { get; set; }

        [DataMember(Name = "extended")]
        public int Extended { get; set; }

        [DataMember(Name = "price")]
        public decimal Price { get; set; }

        [DataMember(Name = "price_wholesale")]
        public decimal PriceWholeSale { get; set; }

        /// <summary>
        /// Stock arrives as a float; Product converts it to decimal, so fractional quantities carry
        /// float precision.
        /// </summary>
        [DataMember(Name = "stock")]
        public float Stock { get; set; }

        [DataMember(Name = "active")]
        public bool Active { get; set; }

        [DataMember(Name = "code")]
        public string Code { get; set; }

        [DataMember(Name = "ean")]
        public string Ean { get; set; }

        /// <summary>
        /// option_id: ovalue_id
        /// </summary>
        [DataMember(Name = "options")]
        public Dictionary<string, string> Options { get; set; } = new Dictionary<string, string>();
    }
}
