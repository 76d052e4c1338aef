/*
 * Holds an address read from the store's JSON, binding each snake_case key to one property, and
 * exposes it through IAddress. Name and Street are computed from the bound fields and carry no
 * DataMember of their own.
 */
using System.Runtime.Serialization;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    [DataContract]
    public class Address : IAddress
    {
        [DataMember(Name = "first_name")]
        public string FirstName { get; set; }

        [DataMember(Name = "last_name")]
        public string LastName { get; set; }

        /// <summary>
        /// Last name comes first with one space between, so LastName "B" and FirstName "A" give "B
        /// A"; a null part counts as empty, which leaves a stray space.
        /// </summary>
        public string Name => LastName+" "+FirstName;

        [DataMember(Name = "company")]
        public string Company { get; set; }

        [DataMember(Name = "address_1")]
        public string Address1 { get; set; }

        [DataMember(Name = "address_2")]
        public string Address2 { get; set; }

        [DataMember(Name = "city")]
        public string City { get; set; }

        [DataMember(Name = "state")]
        public string State { get; set; }

        [DataMember(Name = "postcode")]
        public string Postcode { get; set; }

        [DataMember(Name = "country")]
        public string Country { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "phone")]
        public string Phone { get; set; }

        public string TaxIdentificationNumber { get; }

        /// <summary>
        /// Joins both address lines with a space, so an empty Address2 still leaves a trailing
        /// space.
        /// </summary>
        public string Street => Address1+" "+Address2;
    }
}
