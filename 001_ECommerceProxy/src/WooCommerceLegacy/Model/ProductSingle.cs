/*
 * Wraps a single-product reply, in which the product sits under the "product" key.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    [DataContract]
    public class ProductSingle
    {
        [DataMember(Name = "product")]
        public Product Product { get; set; }
    }
}
