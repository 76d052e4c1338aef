/*
 * Receives one attribute of a variation; unlike ProductAttribute, it carries a single option
 * string instead of an options array.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    [DataContract]
    public class VariationAttribute
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "slug")]
        public string Slug { get; set; }

        [DataMember(Name = "option")]
        public string Option { get; set; }
    }
}
