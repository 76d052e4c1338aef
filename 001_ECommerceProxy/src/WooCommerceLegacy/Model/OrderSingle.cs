/*
 * Wraps a single-order reply, in which the order sits under the "order" key.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    [DataContract]
    public class OrderSingle
    {
        [DataMember(Name = "order")]
        public Order Order { get; set; }
    }
}
