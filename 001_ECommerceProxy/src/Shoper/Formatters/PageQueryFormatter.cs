/*
 * Writes page and limit from the page query, then appends at most the first Order entry, because
 * the loop breaks after one item.
 */
using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;
using System.Text;

namespace WeldeRia.MK.ECommerce.Shoper.Formatters
{
    public class PageQueryFormatter : Formatter<PageQuery>
    {
        public override string ToQuery(PageQuery subject)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(string.Format("page={0}&limit={1}", subject.PageNumber, subject.PageSize));

            // An empty Order appends nothing, e.g. page=2&limit=50.
            foreach (var item in subject.Order)
            {
                builder.Append("&order=" + item);
                break;
            }

            return builder.ToString();
        }
    }
}
