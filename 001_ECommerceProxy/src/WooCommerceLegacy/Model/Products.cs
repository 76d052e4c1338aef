/*
 * Wraps the products array that the API returns under a "products" key.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    [DataContract]
    public class Products
    {
        [DataMember(Name = "products")]
        public Product[] Items { get; set; }
    }
}
