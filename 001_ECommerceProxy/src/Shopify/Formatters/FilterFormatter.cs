/*
 * Formats one Filter as "field=value", URL-encoding both sides. The value goes through
 * Convert.ToString first, so the number 5 becomes "5".
 */
using System;
using System.Web;
using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Shopify.Formatters
{
    public class FilterFormatter : Formatter<Filter>
    {
        public override string ToQuery(Filter subject)
        {
            return HttpUtility.UrlEncode(subject.Field) + "=" + HttpUtility.UrlEncode(Convert.ToString(subject.Value));
        }
    }
}
