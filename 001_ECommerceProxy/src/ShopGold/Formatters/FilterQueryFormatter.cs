/*
 * Builds the search query parameter from a FilterQuery. Each filter is formatted by
 * FilterFormatter, the results are joined with commas, and the whole list is URL-encoded under the
 * name search.
 */
using WeldeRia.MK.ECommerce.Generic.Model;
using System;
using System.Linq;
using Formatter = WeldeRia.MK.ECommerce.Generic.Formatters.Formatter<WeldeRia.MK.ECommerce.Generic.Model.FilterQuery>;

namespace WeldeRia.MK.ECommerce.ShopGold.Formatters
{

    /// <summary>
    /// Formatuje Filter query
    /// </summary>
    public class FilterQueryFormatter : Formatter
    {
        /// <summary>
        /// Formatuje parametr search
        /// </summary>
        public override string ToQuery(FilterQuery subject)
        {
            // An empty filter list gives null rather than an empty search= parameter.
            if (!subject.Filters.Any()) { return null; }

            var filterFormatter = new FilterFormatter();
            // Example: filter values 5 and abc join to 5,abc.
            var query = String.Join(",", subject.Filters.Select(o => filterFormatter.ToQuery(o)));
            // UrlEncode also encodes the joining commas, so 5,abc is sent as search=5%2cabc.
            return "search=" + System.Web.HttpUtility.UrlEncode(query);
        }
    }
}
