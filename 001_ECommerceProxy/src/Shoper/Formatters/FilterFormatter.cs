/*
 * Builds one JSON member from a filter. The value is serialized with dates as "yyyy-MM-dd
 * HH:mm:ss" and string values are quoted by hand, then the operator chooses between a plain pair
 * and a nested object.
 */
using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;
using System;
using System.Web;
using Newtonsoft.Json;

namespace WeldeRia.MK.ECommerce.Shoper.Formatters
{
    public class FilterFormatter : Formatter<Filter>
    {
        ///<inheritdoc/>
        public override string ToQuery(Filter filter)
        {
            var value = JsonConvert.SerializeObject(filter.Value, new JsonSerializerSettings { DateFormatString = "yyyy-MM-dd HH:mm:ss" });

            if (filter.Value != null && filter.Value.GetType() == typeof(string))
            {
                value = "\"" + HttpUtility.JavaScriptStringEncode(Convert.ToString(filter.Value)) + "\"";
            }

            // Equality drops the operator, so Field name with Value "a" gives "name":"a".
            if (filter.Operator == "=")
            {
                return "\"" + filter.Field + "\":" + value;
            }

            //{"name":{"$like":"a%"}
            return "\"" + filter.Field + "\":{\"" + filter.Operator + "\":" + value + "}";
        }
    }
}
