/*
 * Maps an order status id and name onto IOrderStatus. Id also carries an OrderBy attribute that
 * names the orders_status_id key.
 */
using WeldeRia.MK.ECommerce.Generic.Model;
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.ShopGold.Model
{
    [DataContract]
    public class OrderStatus : IOrderStatus
    {
        [OrderBy("orders_status_id")]
        [DataMember(Name = "orders_status_id")]
        public int Id { get; set; }

        [DataMember(Name = "orders_status_name")]
        public string Name { get; set; }
    }
}
