/*
 * Turns a FilterQuery into Fakturownia's period query parameters.
 */
using System;
using System.Linq;

using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Fakturownia.Formatters
{
    public class FilterQueryFormatter : Formatter<FilterQuery>
    {
        public override string ToQuery(FilterQuery subject)
        {
            // With no filters at all, the current month is requested.
            if (!subject.Filters.Any())
                return "period=this_month";

            // A missing "from" or "to" filter leaves its parameter empty.
            var from = Convert.ToString(subject.Filters.FirstOrDefault(o => o.Field == "from")?.Value);
            var to = Convert.ToString(subject.Filters.FirstOrDefault(o => o.Field == "to")?.Value);

            return "period=more&date_from=" + from + "&date_to=" + to;
        }
    }
}
