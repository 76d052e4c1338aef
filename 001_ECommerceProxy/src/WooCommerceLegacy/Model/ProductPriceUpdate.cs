/*
 * Builds the JSON body of a price change by nesting regular_price under a "product" key.
 * UpdateProductPrice sends this body in its PUT request.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    [DataContract]
    public class ProductPriceUpdateWrapper
    {
        [DataMember(Name = "product")]
        public ProductPriceUpdate Product { get; set; }
    }

    [DataContract]
    public class ProductPriceUpdate
    {
        [DataMember(Name = "regular_price")]
        public decimal RegularPrice { get; set; }
    }
}
