/*
 * Typed formatter base: the untyped call casts the subject to T, which throws on any other type.
 */
namespace WeldeRia.MK.ECommerce.Generic.Formatters
{
    public abstract class Formatter<T> : IFormatter
    {
        public abstract string ToQuery(T subject);

        string IFormatter.ToQuery(IUrlFormattable subject)
        {
            return ToQuery((T)subject);
        }
    }
}
