/*
 * Contract for paged reads of orders, which can also be narrowed by status id, of one order's
 * products, and of order statuses.
 */
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Generic
{
    public interface IApiOrders
    {
        IPageResponse<IOrder> GetOrders(PageQuery pageQuery, FilterQuery filterQuery, int orderStatusId);

        IPageResponse<IOrderProduct> GetOrderProducts(string orderId, PageQuery pageQuery);

        IPageResponse<IOrderStatus> GetOrderStatuses(PageQuery pageQuery, FilterQuery filterQuery);
    }
}
