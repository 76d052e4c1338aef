/*
 * Maps one product variation from the legacy API, keeping prices as raw strings and building a
 * display name from its attributes.
 */
using WeldeRia.MK.ECommerce.Generic.Model;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    [DataContract]
    public class Variation
    {
        [DataMember(Name = "id")]
        public int VariationId { get; set; }

        [DataMember(Name = "slug")]
        public string Code { get; set; }

        [DataMember(Name = "sku")]
        public string Ean { get; set; }

        [DataMember(Name = "price")]
        public string Price { get; set; }

        [DataMember(Name = "regular_price")]
        public string RegularPrice { get; set; }

        [DataMember(Name = "sale_price")]
        public string SalePrice { get; set; }

        /// <summary>
        /// Nullable, so Stock stays null when the API sends no quantity.
        /// </summary>
        [DataMember(Name = "stock_quantity")]
        public decimal? Stock { get; set; }

        [DataMember(Name = "attributes")]
        public VariationAttribute[] Attributes { get; set; }

        /// <summary>
        /// IsActive is read from the purchaseable field.
        /// </summary>
        [DataMember(Name = "purchaseable")]
        public bool IsActive { get; set; }

        public string Name
        {
            get
            {
                // With no attributes, the name is an empty string rather than null.
                if (Attributes == null)
                    return string.Empty;

                StringBuilder name = new StringBuilder();
                // Each attribute is written as Name=Option, joined by ", ", so color red and size
                // M give "color=red, size=M".
                foreach (VariationAttribute attibute in Attributes)
                {
                    if (name.Length > 0)
                        name.Append(", ");

                    name.Append(attibute.Name + "=" + attibute.Option);
                }

                return name.ToString();
            }
        }
    }
}
