/*
 * A list of Filter conditions, where the convenience constructor adds one equality filter. The
 * Filters list is created once and mutated, never replaced.
 */
using System.Collections.Generic;
using WeldeRia.MK.ECommerce.Generic.Formatters;

namespace WeldeRia.MK.ECommerce.Generic.Model
{
    public class FilterQuery : IUrlFormattable
    {
        public FilterQuery()
        {
        }

        public FilterQuery(string field, object value)
        {
            Filters.Add(new Filter(field, value));
        }

        public ICollection<Filter> Filters { get; } = new List<Filter>();
    }
}
