/*
 * Renders a QueryParameter as name=value, URL-encoding both parts. The value is converted with
 * invariant culture, so 1.5m gives "1.5", and null gives "name=".
 */
using System;
using System.Globalization;
using System.Web;

namespace WeldeRia.MK.ECommerce.Generic.Formatters
{
    public class QueryParameterFormatter : Formatter<QueryParameter>
    {
        public override string ToQuery(QueryParameter subject)
        {
            return HttpUtility.UrlEncode(subject.Name) + "=" +
                HttpUtility.UrlEncode(Convert.ToString(subject.Value, CultureInfo.InvariantCulture));
        }
    }
}
