/*
 * Builds the paging part of a query string from a PageQuery. The page number and page size are
 * always written, and an orderby parameter is added only when at least one ordering is given.
 */
using WeldeRia.MK.ECommerce.Generic.Model;
using System.Linq;
using System.Text;
using Formatter = WeldeRia.MK.ECommerce.Generic.Formatters.Formatter<WeldeRia.MK.ECommerce.Generic.Model.PageQuery>;

namespace WeldeRia.MK.ECommerce.ShopGold.Formatters
{

    /// <summary>
    /// Formatuje Page query
    /// </summary>
    public class PageQueryFormatter : Formatter
    {
        /// <summary>
        /// Formatuje parametry page, pageSize i orderby
        /// </summary>
        public override string ToQuery(PageQuery subject)
        {
            var strBuilder = new StringBuilder();
            // Example: page 2 with size 50 gives page=2&pageSize=50, and an order value x then
            // adds &orderby=x.
            strBuilder.Append($"page={subject.PageNumber}&pageSize={subject.PageSize}");
            // Only the first ordering is used and any further entries are ignored. On an empty
            // list FirstOrDefault gives null, so orderby is left out.
            var order = subject.Order.FirstOrDefault();
            if (order != null)
            {
                // The order value is appended as it is, without URL encoding.
                strBuilder.Append($"&orderby="+ order.Order);
            }

            return strBuilder.ToString();
        }
    }
}
