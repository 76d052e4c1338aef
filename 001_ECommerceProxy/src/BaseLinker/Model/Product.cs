/*
 * Holds BaseLinker product shapes exposed as IProduct. Product serves the list calls, ProductData
 * holds detailed data with variants, and ProductVariant is one variant. A variant takes its
 * product id and name from its parent, which is linked after deserialization. Members the API does
 * not supply return fixed values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.BaseLinker.Model
{
    /// <summary>
    /// Produkt listy (getProductsList, getInventoryProductsList)
    /// </summary>
    [DataContract]
    public class Product : IProduct
    {
        [DataMember(Name = "product_id")]
        public string ProductId { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "sku")]
        public string Code { get; set; }

        [DataMember(Name = "ean")]
        public string Ean { get; set; }

        [DataMember(Name = "quantity")]
        public decimal Stock { get; set; }

        [DataMember(Name = "price_brutto")]
        public decimal Price { get; set; }

        public decimal Price2 => 0;

        /// <summary>
        /// This is not a data member, so deserialization leaves it unset.
        /// </summary>
        public string StorageId { get; set; }

        public string VariantId => "0";

        public string StockId => "0";

        public bool IsActive => true;

        public bool IsVariant => false;

        public int VariantCount => 0;
    }

    /// <summary>
    /// Dane produktu z wariantami (getProductsData)
    /// </summary>
    [DataContract]
    public class ProductData : Product, IProduct
    {
        [DataMember(Name = "price_wholesale_netto")]
        public decimal PriceWholesale { get; set; }

        [DataMember(Name = "variants")]
        public List<ProductVariant> Variants { get; set; } = new List<ProductVariant>();

        decimal IProduct.Price2 => PriceWholesale;

        int IProduct.VariantCount => Variants.Count;

        /// <summary>
        /// This callback runs after the object is read. Without it, Parent stays null, ProductId is
        /// null, and a variant named XL gets the Name " [XL]".
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            Variants.ForEach(o => o.Parent = this);
        }
    }

    [DataContract]
    public class ProductVariant : IProduct
    {
        internal ProductData Parent { get; set; }

        [DataMember(Name = "variant_id")]
        public string VariantId { get; set; }

        [DataMember(Name = "name")]
        public string VariantName { get; set; }

        [DataMember(Name = "sku")]
        public string Code { get; set; }

        [DataMember(Name = "ean")]
        public string Ean { get; set; }

        [DataMember(Name = "quantity")]
        public decimal Stock { get; set; }

        [DataMember(Name = "price")]
        public decimal Price { get; set; }

        public string StorageId { get; set; }

        public string ProductId => Parent?.ProductId;

        /// <summary>
        /// Example: product "Shirt" with variant "XL" gives "Shirt [XL]".
        /// </summary>
        public string Name => Parent?.Name + " [" + VariantName + "]";

        public string StockId => "0";

        public bool IsActive => true;

        public decimal Price2 => 0;

        public bool IsVariant => true;

        public int VariantCount => 0;
    }
}
