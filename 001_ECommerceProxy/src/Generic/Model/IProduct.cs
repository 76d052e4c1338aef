/*
 * Platform-neutral view of a product or of one of its variants: ids, activity, name and codes,
 * stock, two prices and variant data.
 */
namespace WeldeRia.MK.ECommerce.Generic.Model
{
    public interface IProduct
    {
        string StorageId { get; }
        string ProductId { get; }
        string VariantId { get; }
        string StockId { get; }
        bool IsActive { get; }
        string Name { get; }
        string Code { get; }
        string Ean { get; }
        decimal Stock { get; }
        decimal Price { get; }
        decimal Price2 { get; }
        bool IsVariant { get; }
        int VariantCount { get; }
    }
}
