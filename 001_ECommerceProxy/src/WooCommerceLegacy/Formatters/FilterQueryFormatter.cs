/*
 * Turns a FilterQuery into one search parameter by joining each filter's rendered value with
 * commas and URL-encoding the joined text.
 */
using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;
using System;
using System.Linq;
using System.Web;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Formatters
{
    public class FilterQueryFormatter : Formatter<FilterQuery>
    {
        public override string ToQuery(FilterQuery subject)
        {
            // Returns null, not an empty string, when there are no filters, so callers must leave
            // the parameter out.
            if (!subject.Filters.Any())
                return null;

            var filterFormatter = new FilterFormatter();
            // Values "red" and 12 join to "red,12", which UrlEncode turns into search=red%2c12, so
            // the separating comma is encoded as well.
            var filtersAggregateString = String.Join(",", subject.Filters.Select((filter) => filterFormatter.ToQuery(filter)));

            return "search=" + HttpUtility.UrlEncode(filtersAggregateString);
        }
    }
}
