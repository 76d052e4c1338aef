using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;
using System;
using System.Web;

namespace WeldeRia.MK.ECommerce.Shoper.Model
{
    public class FilterFormatter : Formatter<Filter>
    {
        ///<inheritdoc/>
        public override string ToQuery(Filter filter)
        {
            var value = Convert.ToString(filter.Value);

            if (filter.Value != null && filter.Value.GetType() == typeof(string))
            {
                value = "\"" + HttpUtility.JavaScriptStringEncode(value) + "\"";
            }

            if (filter.Operator == "=")
            {
                return "\"" + filter.Field + "\":" + value;
            }

            //{"name":{"$like":"a%"}
            return "\"" + filter.Field + "\":{\"" + filter.Operator + "\":" + value + "}";
        }
    }
}
