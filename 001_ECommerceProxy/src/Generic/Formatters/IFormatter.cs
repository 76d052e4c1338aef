/*
 * Turns one query object into its URL query-string fragment.
 */
namespace WeldeRia.MK.ECommerce.Generic.Formatters
{
    public interface IFormatter
    {
        string ToQuery(IUrlFormattable subject);
    }
}
