/*
 * Contract for reading one page of invoices that match a filter.
 */
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Generic
{
    public interface IApiInvoices
    {
        IPageResponse<IInvoice> GetInvoices(PageQuery pageQuery, FilterQuery filterQuery);
    }
}
