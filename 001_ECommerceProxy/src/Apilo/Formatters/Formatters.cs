/*
 * Turns generic filter and page queries into URL query strings. The filter-query formatter joins
 * one FilterFormatter result per filter with '&', and the page formatter writes limit, offset and
 * an optional sort.
 */
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Formatters;
using System;
using System.Linq;
using System.Text;
using System.Web;

namespace WeldeRia.MK.ECommerce.Apilo.Formatters
{
    [System.Diagnostics.DebuggerDisplay("{ToQuery()}")]
    public class FilterFormatter : Generic.Formatters.Formatter<Generic.Model.Filter>
    {
        /// <summary>
        /// Only '=' is supported, with field and value URL-encoded: field 'status' with value 'new
        /// paid' gives status=new+paid. Any other operator throws NotSupportedException.
        /// </summary>
        public override string ToQuery(Generic.Model.Filter subject)
        {
            var value = System.Convert.ToString(subject.Value);
            switch (subject.Operator)
            {
                case "=":
                    return HttpUtility.UrlEncode(subject.Field) + "=" + HttpUtility.UrlEncode(value);
            }

            throw new NotSupportedException();
        }
    }

    public class FilterQueryFormatter : Generic.Formatters.Formatter<Generic.Model.FilterQuery>
    {
        public override string ToQuery(Generic.Model.FilterQuery subject)
        {
            // Returns null, not an empty string, when there are no filters.
            if (!subject.Filters.Any())
                return null;

            var formatter = new FilterFormatter();

            return string.Join("&", subject.Filters.Select(o => formatter.ToQuery(o)));
        }
    }

    public class PageQueryFormatter : Generic.Formatters.Formatter<Generic.Model.PageQuery>
    {
        public override string ToQuery(Generic.Model.PageQuery subject)
        {
            var query = new StringBuilder();

            query.Append($"limit={subject.PageSize}&offset={subject.Offset}");
            // Only the first sort order is used, and its direction text is appended straight after
            // the field name.
            if (subject.Order.Any())
            {
                var sortOrder = subject.Order.First();
                var direction = sortOrder.Direction.ToSqlCamelCaseString();


                query.Append($"&sort={sortOrder.Order}{direction}");
            }
            
            return query.ToString();
        }
    }

}
