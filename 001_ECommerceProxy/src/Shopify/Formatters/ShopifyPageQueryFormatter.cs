using System.Text;
using System.Web;
using WeldeRia.MK.ECommerce.Generic.Formatters;

namespace WeldeRia.MK.ECommerce.Shopify.Formatters
{
    /// <summary>
    /// limit, a kursor page_info dla stron od drugiej (Shopify nie przyjmuje wtedy innych parametrów)
    /// </summary>
    public class ShopifyPageQueryFormatter : Formatter<ShopifyPageQuery>
    {
        public override string ToQuery(ShopifyPageQuery subject)
        {
            // Limit is always sent.
            var builder = new StringBuilder("limit=" + subject.Limit);
            // A cursor excludes order, so order is sent only when there is no page_info, that is
            // on the first page.
            if (!string.IsNullOrEmpty(subject.PageInfo))
                builder.Append("&page_info=" + HttpUtility.UrlEncode(subject.PageInfo));
            else if (!string.IsNullOrEmpty(subject.Order))
                builder.Append("&order=" + HttpUtility.UrlEncode(subject.Order));
            return builder.ToString();
        }
    }
}
