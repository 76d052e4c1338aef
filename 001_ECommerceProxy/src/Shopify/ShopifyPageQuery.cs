/*
 * Carries a cursor page request: page-info token, page size and sort order, rendered into the URL
 * by ShopifyPageQueryFormatter.
 */
using WeldeRia.MK.ECommerce.Generic.Formatters;

namespace WeldeRia.MK.ECommerce.Shopify
{
    public class ShopifyPageQuery: IUrlFormattable
    {
        public string PageInfo { get; set; }
        public int Limit { get; set; }
        public string Order { get; set; }
    }
}
