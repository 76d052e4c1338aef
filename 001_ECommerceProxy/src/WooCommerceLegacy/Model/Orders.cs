/*
 * Wraps the orders array that the API returns under an "orders" key.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    [DataContract]
    public class Orders
    {
        [DataMember(Name = "orders")]
        public Order[] Items { get; set; }
    }
}
