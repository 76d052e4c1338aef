/*
 * Shopify product JSON with its variants and options. It does not implement IProduct. OrderBy
 * gives the API names of the id and title fields for sorting.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Shopify.Model
{
    [DataContract]
    public class Product
    {
        [DataMember(Name = "id"), OrderBy("id")]
        public string Id { get; set; }

        [DataMember(Name = "title"), OrderBy("title")]
        public string Title { get; set; }

        [DataMember(Name = "handle")]
        public string Handle { get; set; }

        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "variants")]
        public List<Variant> Variants { get; set; } = new List<Variant>();

        [DataMember(Name = "options")]
        public List<ProductOption> Options { get; set; } = new List<ProductOption>();
    }

    [DataContract]
    public class ProductOption
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "position")]
        public int Position { get; set; }
    }
}
