/*
 * Data contract holding a slug and description pair from the API.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    [DataContract]
    public class Data
    {
        [DataMember(Name = "slug")]
        public string Slug { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }
    }
}
