/*
 * Data contract for an order's payment method id, title and paid flag; Order reads Paid for
 * TotalPaid and the title as PaymentForm.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    [DataContract]
    public class PaymentDetails
    {
        [DataMember(Name = "method_id")]
        public string MethodId { get; set; }

        [DataMember(Name = "method_title")]
        public string MethodTitle { get; set; }

        [DataMember(Name = "paid")]
        public bool Paid { get; set; }
    }
}
