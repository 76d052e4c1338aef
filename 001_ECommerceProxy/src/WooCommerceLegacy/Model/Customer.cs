/*
 * Data contract for a customer as returned by the legacy API, mapping its snake_case field names
 * onto properties, with separate billing and shipping addresses.
 */
using System;
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    [DataContract]
    public class Customer
    {

        /// <summary>
        /// Id is 64-bit; Order.UserId converts it to text.
        /// </summary>
        [DataMember(Name = "id")]
        public Int64 Id { get; set; }

        [DataMember(Name = "email")]
        public String Email { get; set; }

        [DataMember(Name = "first_name")]
        public String FirstName { get; set; }

        [DataMember(Name = "last_name")]
        public String LastName { get; set; }

        [DataMember(Name = "billing_address")]
        public Address BillingAddress { get; set; }

        [DataMember(Name = "shipping_address")]
        public Address ShippingAddress { get; set; }
    }
}
