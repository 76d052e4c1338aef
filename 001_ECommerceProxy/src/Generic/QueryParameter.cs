/*
 * A free name/value pair for a query; QueryParameterFormatter renders it, turning the value into
 * text with invariant culture.
 */
using WeldeRia.MK.ECommerce.Generic.Formatters;

namespace WeldeRia.MK.ECommerce.Generic
{
    /// <summary>
    /// Pojedynczy parametr zapytania: nazwa=wartość
    /// </summary>
    public class QueryParameter : IUrlFormattable
    {
        public QueryParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }
}
