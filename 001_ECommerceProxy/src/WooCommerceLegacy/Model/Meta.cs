/*
 * Data contract for a key, value and label entry, which OrderLineItem carries as its metadata.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    [DataContract]
    public class Meta
    {
        [DataMember(Name = "key")]
        public string Key { get; set; }
        [DataMember(Name = "value")]
        public string Value { get; set; }
        [DataMember(Name = "label")]
        public string Label { get; set; }
    }
}
