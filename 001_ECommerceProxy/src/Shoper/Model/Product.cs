/*
 * JSON model of a shop product that implements IProduct, where most IProduct values are derived.
 * Stock, prices and stock id come from the nested stock object, and name and active flag come from
 * the pl_PL translation. Each falls back to zero, null or inactive when its source is absent.
 * IsVariant and VariantCount have no DataMember, so only code sets them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Shoper.Model
{
    [DataContract]
    public class Product : IProduct
    {
        [DataMember(Name = "product_id"), OrderBy("product_id")]
        public string ProductId { get; set; }

        [DataMember(Name = "code"), OrderBy("code")]
        public string Code { get; set; }

        [DataMember(Name = "ean")]
        public string Ean { get; set; }

        [DataMember(Name = "stock")]
        public ProductStock ProductStock { get; set; }

        [DataMember(Name = "translations")]
        public Dictionary<string, Translation> Translations { get; set; } = new Dictionary<string, Translation>();

        /// <summary>
        /// Identyfikatory opcji, z których powstają warianty
        /// </summary>
        [DataMember(Name = "options")]
        public List<int> Options { get; set; } = new List<int>();

        /// <summary>
        /// Storage id is a constant empty string for this model.
        /// </summary>
        public string StorageId => "";

        /// <summary>
        /// The variant id is the stock id only on variant rows; a main product gives an empty
        /// string.
        /// </summary>
        public string VariantId => IsVariant ? ProductStock?.StockId : "";

        public string StockId => ProductStock?.StockId;

        /// <summary>
        /// A missing pl_PL entry yields a fresh Translation, so the product reads as inactive with
        /// a null name.
        /// </summary>
        private Translation Polish => Translations.ContainsKey("pl_PL") ? Translations["pl_PL"] : new Translation();

        public bool IsActive => Polish.Active;

        public string Name => Polish.Name;

        /// <summary>
        /// The float stock converts to decimal, and a missing stock object gives 0.
        /// </summary>
        public decimal Stock => (decimal)(ProductStock?.Stock ?? 0);

        public decimal Price => ProductStock?.Price ?? 0;

        public decimal Price2 => ProductStock?.PriceWholeSale ?? 0;

        public bool IsVariant { get; set; }

        public int VariantCount { get; set; }
    }

    [DataContract]
    public class Translation
    {
        [DataMember(Name = "active")]
        public bool Active { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }
    }
}
