/*
 * Contract for a platform's product catalogue: list storages, page through a storage's products by
 * activity and product/variant view, find one product by code or EAN, and set stock or price with
 * VAT rate.
 */
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Generic
{
    public interface IApiProducts
    {
        IPageResponse<IStorage> GetStorages(PageQuery pageQuery, FilterQuery filterQuery);

        IPageResponse<IProduct> GetProducts(string storageId, bool onlyActive, ProductView productView, PageQuery pageQuery, FilterQuery filterQuery);

        IProduct GetProductByCode(string storageId, string code);

        IProduct GetProductByEan(string storageId, string ean);

        bool UpdateProductStock(string storageId, string productId, string variantId, string stockId, decimal stock);

        bool UpdateProductPrice(string storageId, string productId, string variantId, string stockId, decimal price, decimal vatRate);
    }
}
