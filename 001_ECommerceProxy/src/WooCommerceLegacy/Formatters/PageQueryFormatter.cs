/*
 * Builds the paging and sorting part of a query string from a PageQuery.
 */
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;
using System.Linq;
using System.Text;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Formatters
{
    public class PageQueryFormatter : Formatter<PageQuery>
    {
        public override string ToQuery(PageQuery subject)
        {
            var builder = new StringBuilder();
            // Page 2 with size 50 gives "page=2&per_page=50"; the values are inserted without URL
            // encoding.
            builder.Append($"page={subject.PageNumber}&per_page={subject.PageSize}");

            // Only the first ordering is sent and any later ones are ignored; with none, the
            // orderby and order parameters are left out.
            var order = subject.Order.FirstOrDefault();
            if (order != null)
                builder.Append($"&orderby={order.Order}&order={order.Direction.ToSqlLowerCaseString()}");

            return builder.ToString();
        }
    }
}
