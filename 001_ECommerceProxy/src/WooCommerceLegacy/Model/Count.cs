/*
 * Receives a count endpoint's reply; Total drives the page count in paged results.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    [DataContract]
    public class Count
    {
        [DataMember(Name = "count")]
        public int Total { get; set; }
    }
}
