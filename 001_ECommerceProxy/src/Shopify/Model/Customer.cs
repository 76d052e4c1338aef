/*
 * Maps a customer record between snake-case data-contract members, such as first_name and
 * admin_graphql_api_id, and properties. The flags and CreatedAt are not nullable, so a missing
 * member leaves false or DateTime.MinValue. UpdatedAt is nullable and stays null in that case.
 */
using System;
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.Shopify.Model
{
    [DataContract]
    public class Customer
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "accepts_marketing")]
        public Boolean AcceptsMarketing { get; set; }

        [DataMember(Name = "created_at")]
        public DateTime CreatedAt { get; set; }

        [DataMember(Name = "updated_at")]
        public DateTime? UpdatedAt { get; set; }

        [DataMember(Name = "first_name")]
        public string FirstName { get; set; }

        [DataMember(Name = "last_name")]
        public string LastName { get; set; }

        [DataMember(Name = "state")]
        public string State { get; set; }

        [DataMember(Name = "note")]
        public string Note { get; set; }

        [DataMember(Name = "verified_email")]
        public Boolean VerifiedEmail { get; set; }

        [DataMember(Name = "tax_exempt")]
        public Boolean TaxExempt { get; set; }
        
        [DataMember(Name = "phone")]
        public string Phone { get; set; }

        /// <summary>
        /// Tags are kept as one string and are not split into a list.
        /// </summary>
        [DataMember(Name = "tags")]
        public string Tags { get; set; }

        [DataMember(Name = "currency")]
        public string Currency { get; set; }

        [DataMember(Name = "admin_graphql_api_id")]
        public string AdminGraphqlApiId { get; set; }
    }
}
