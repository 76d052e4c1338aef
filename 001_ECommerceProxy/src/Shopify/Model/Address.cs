/*
 * Shopify address JSON exposed as IAddress. The two street lines are combined into Street.
 * TaxIdentificationNumber is always null, because the JSON mapping reads no tax number.
 */
using System.Runtime.Serialization;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Shopify.Model
{
    [DataContract]
    public class Address : IAddress
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "company")]
        public string Company { get; set; }

        [DataMember(Name = "address1")]
        public string Address1 { get; set; }

        [DataMember(Name = "address2")]
        public string Address2 { get; set; }

        /// <summary>
        /// Joined with a space, then trimmed. "Main 1" with no second line gives "Main 1" with no
        /// trailing space.
        /// </summary>
        public string Street => (Address1 + " " + Address2).Trim();

        [DataMember(Name = "city")]
        public string City { get; set; }

        [DataMember(Name = "zip")]
        public string Postcode { get; set; }

        [DataMember(Name = "country")]
        public string Country { get; set; }

        [DataMember(Name = "phone")]
        public string Phone { get; set; }

        public string TaxIdentificationNumber => null;
    }
}
