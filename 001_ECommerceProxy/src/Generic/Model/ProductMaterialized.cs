/*
 * Immutable IProduct built from separately gathered values, for rows that are assembled in code
 * rather than deserialized.
 */
namespace WeldeRia.MK.ECommerce.Generic.Model
{
    /// <summary>
    /// Produkt lub wariant złożony z danych platformy
    /// </summary>
    public class ProductMaterialized : IProduct
    {
        /// <summary>
        /// Copies each argument unchanged into its get-only property, with no validation.
        /// variantCount defaults to 0. isVariant and variantCount are independent, so nothing stops
        /// a variant row from also reporting a non-zero variant count, or a product from reporting
        /// zero. Callers decide how to combine the two for main products, variants and products
        /// without variants.
        /// </summary>
        public ProductMaterialized(string storageId, string productId, string variantId, string stockId, bool isActive,
            string name, string code, string ean, decimal stock, decimal price, decimal price2, bool isVariant, int variantCount = 0)
        {
            StorageId = storageId;
            ProductId = productId;
            VariantId = variantId;
            StockId = stockId;
            IsActive = isActive;
            Name = name;
            Code = code;
            Ean = ean;
            Stock = stock;
            Price = price;
            Price2 = price2;
            IsVariant = isVariant;
            VariantCount = variantCount;
        }

        public string StorageId { get; }
        public string ProductId { get; }
        public string VariantId { get; }
        public string StockId { get; }
        public bool IsActive { get; }
        public string Name { get; }
        public string Code { get; }
        public string Ean { get; }
        public decimal Stock { get; }
        public decimal Price { get; }
        public decimal Price2 { get; }
        public bool IsVariant { get; }
        public int VariantCount { get; }
    }
}
