/*
 * Data contract for one shipping line of an order, holding its id, method id and title, net total
 * and tax total.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    [DataContract]
    public class ShippingLine
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "method_title")]
        public string MethodTitle { get; set; }

        [DataMember(Name = "method_id")]
        public string MethodId { get; set; }

        [DataMember(Name = "total")]
        public decimal Total { get; set; }

        [DataMember(Name = "total_tax")]
        public decimal TotalaTax { get; set; }
    }
}
