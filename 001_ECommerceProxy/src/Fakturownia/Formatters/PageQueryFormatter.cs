/*
 * Writes a PageQuery as the page and per_page query parameters.
 */
using System.Text;

using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Fakturownia.Formatters
{
    public class PageQueryFormatter : Formatter<PageQuery>
    {
        public override string ToQuery(PageQuery subject)
        {
            var sb = new StringBuilder();
            // PageNumber 3 with PageSize 50 gives "page=3&per_page=50".
            sb.Append(string.Format("page={0}&per_page={1}", subject.PageNumber, subject.PageSize));
            return sb.ToString();
        }
    }
}
