/*
 * One field condition of a FilterQuery; the two-argument constructor uses "=" as the operator.
 * Field is settable so that MapToApiProperties can rename it to the API field name in place.
 */
using WeldeRia.MK.ECommerce.Generic.Formatters;

namespace WeldeRia.MK.ECommerce.Generic.Model
{
    /// <summary>
    /// Warunek: pole, operator ("=" gdy nie podano) i wartość
    /// </summary>
    public class Filter : IUrlFormattable
    {
        public Filter(string field, object value) : this(field, "=", value)
        {
        }

        public Filter(string field, string @operator, object value)
        {
            Field = field;
            Operator = @operator;
            Value = value;
        }

        public string Field { get; set; }

        public string Operator { get; set; }

        public object Value { get; set; }
    }
}
