/*
 * Maps a legacy API product onto IProduct. Prices arrive as strings and are parsed on every read,
 * stock may be absent, and several interface members have no API field: they are marked
 * IgnoreDataMember or carry no DataMember, so they either return fixed values or are left for
 * other code to set.
 */
using WeldeRia.MK.ECommerce.Generic.Model;
using System;
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    [DataContract]
    public class Product : IProduct
    {
        [DataMember(Name = "id"), OrderBy("id")]
        public int Id { get; set; }

        [IgnoreDataMember]
        public string ProductId
        {
            get
            {
                // Id as text, so 42 becomes "42".
                return Convert.ToString(Id);
            }
        }

        [IgnoreDataMember]
        public string VariantId
        {
            get
            {
                // Always an empty string for this type.
                return "";
            }
        }

        [IgnoreDataMember]
        public string StorageId { get; set; }

        [IgnoreDataMember]
        public string StockId { get; set; }

        public bool IsActive
        {
            get
            {
                // Only the status "publish" counts as active; any other or missing status is
                // inactive.
                return Status == "publish";
            }
        }

        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "title"), OrderBy("title")]
        public string Name { get; set; }

        [DataMember(Name = "sku"), OrderBy("sku")]
        public string Code { get; set; }

        [IgnoreDataMember]
        public string Ean { get; set; }

        [DataMember(Name = "manage_stock")]
        public bool ManageStock { get; set; }

        [DataMember(Name = "stock_quantity")]
        public decimal? StockQuantity { get; set; }

        public decimal Stock
        {
            get
            {
                // A null stock_quantity counts as 0 stock.
                return StockQuantity ?? 0;
            }
        }

        [DataMember(Name = "sale_price")]
        public string SalePrice { get; set; }

        public decimal Price2
        {
            get
            {
                decimal result;
                // Parses with the invariant culture, so "12.50" reads as 12.50 whatever the
                // machine's locale, and NumberStyles.Number also accepts thousands separators such
                // as "1,200.50". Null, empty or unparsable text gives 0.
                if (decimal.TryParse(SalePrice, System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture, out result))
                    return result;

                return 0;
            }
        }

        [DataMember(Name = "regular_price"), OrderBy("price")]
        public string RegularPrice { get; set; }

        public decimal Price
        {
            get
            {
                decimal result;
                // Parsed the same way as Price2: a missing or invalid regular price gives 0.
                if (decimal.TryParse(RegularPrice, System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture, out result))
                    return result;

                return 0;
            }
        }

        /// <summary>
        /// Not mapped from the API, so these stay at their defaults until other code sets them.
        /// </summary>
        public bool IsVariant { get; set; }
        public int VariantCount { get; set; }

        [DataMember(Name = "variations")]
        public Variation[] Variations { get; set; }

        [DataMember(Name = "attributes")]
        public VariationAttribute[] Attributes { get; set; }
    }
}
