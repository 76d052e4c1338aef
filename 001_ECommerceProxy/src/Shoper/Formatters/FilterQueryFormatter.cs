/*
 * Joins each filter's JSON member with commas inside braces and URL-encodes the result as the
 * filters parameter; an empty filter list gives null.
 */
using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;
using System.Linq;
using System.Web;

namespace WeldeRia.MK.ECommerce.Shoper.Formatters
{
    public class FilterQueryFormatter : Formatter<FilterQuery>
    {
        ///<inheritdoc/>
        public override string ToQuery(FilterQuery filterQuery)
        {
            if (!filterQuery.Filters.Any())
            {
                return null;
            }

            FilterFormatter filterFormatter = new FilterFormatter();

            // Aggregate without a seed needs at least one element, which the check above ensures.
            var q = filterQuery.Filters.Select(o => filterFormatter.ToQuery(o)).Aggregate((o, p) => o = o + "," + p);

            return "filters=" + HttpUtility.UrlEncode("{" + q + "}");
        }
    }
}
