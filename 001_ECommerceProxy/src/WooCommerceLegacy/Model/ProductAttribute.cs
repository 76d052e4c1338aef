/*
 * Receives one entry of a product's "attributes" JSON array, shaped like the sample below. Each
 * DataMember binds one key, and the "options" array lands in Options as strings.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    [DataContract]
    public class ProductAttribute
    {
        /* "attributes": [
                {
                    "name": "Size", 
                    "slug": "size", 
                    "position": 0, 
                    "visible": true, 
                    "variation": true, 
                    "options": [ "Large", "Small" ]
                }, 
         */
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "slug")]
        public string Slug { get; set; }

        /// <summary>
        /// This is an integer order value; the sample shows 0 for the first attribute.
        /// </summary>
        [DataMember(Name = "position")]
        public int Position { get; set; }

        [DataMember(Name = "visible")]
        public bool Visible { get; set; }

        [DataMember(Name = "variation")]
        public bool Variation { get; set; }

        [DataMember(Name = "options")]
        public string[] Options { get; set; }
    }
}
