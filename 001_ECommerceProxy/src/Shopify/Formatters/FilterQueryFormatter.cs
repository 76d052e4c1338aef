/*
 * Joins the formatted filters with "&", so two filters give "a=1&b=2". Returns null, not an empty
 * string, when there are no filters.
 */
using System.Linq;
using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Shopify.Formatters
{
    public class FilterQueryFormatter : Formatter<FilterQuery>
    {
        public override string ToQuery(FilterQuery subject)
        {
            if (!subject.Filters.Any())
                return null;

            var filterFormatter = new FilterFormatter();
            return string.Join("&", subject.Filters.Select(o => filterFormatter.ToQuery(o)));
        }
    }
}
