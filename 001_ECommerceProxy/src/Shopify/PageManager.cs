/*
 * Turns a generic page request into Shopify's cursor paging. Page 1 needs no cursor; for a later
 * page ConvertToShopifyPageQuery looks up the page_info cursor that RegisterKnownPages stored from
 * a neighbouring page's Link header. Entries are keyed by query text, page number and page size.
 * Pages must therefore be fetched in order, and the same instance must see each response before
 * the request for the next page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Shopify
{
    /// <summary>
    /// Shopify stronicuje kursorem: strona od drugiej jest osiągalna tylko przez page_info z nagłówka Link
    /// strony sąsiedniej. Zapamiętuje kursory według zapytania, numeru i rozmiaru strony.
    /// </summary>
    public class PageManager
    {
        private static readonly Regex LinkRegex = new Regex(@"<[^>]*[?&]page_info=(?<pageInfo>[^&>]+)[^>]*>;\s*rel=""(?<rel>next|previous)""");

        private readonly IDictionary<string, string> knownPages = new Dictionary<string, string>();

        public ShopifyPageQuery ConvertToShopifyPageQuery(string query, PageQuery pageQuery, out bool hasValidPageQuery)
        {
            // Only the first sort order is used; any others are ignored. The field and the
            // lower-case direction word are joined by a space.
            var order = pageQuery.Order.FirstOrDefault();
            var result = new ShopifyPageQuery
            {
                Limit = pageQuery.PageSize,
                Order = order == null ? null : order.Order + " " + order.Direction.ToSqlLowerCaseString()
            };

            // The flag stays false for page 1 and below, where no cursor is set.
            hasValidPageQuery = false;
            if (pageQuery.PageNumber <= 1)
                return result;

            string pageInfo;
            // The page size is part of the key, so a cursor stored for one size is not found when
            // the same page is asked for with another size, and the call throws.
            if (!knownPages.TryGetValue(Key(query, pageQuery.PageNumber, pageQuery.PageSize), out pageInfo))
                throw new ECommerceException(string.Format("Strona {0} zapytania {1} nie jest znana: strony czyta się po kolei", pageQuery.PageNumber, query));

            result.PageInfo = pageInfo;
            hasValidPageQuery = true;
            return result;
        }

        public void RegisterKnownPages(string query, PageQuery pageQuery, HttpResponseMessage response)
        {
            IEnumerable<string> links;
            if (!response.Headers.TryGetValues("Link", out links))
                return;

            // Several Link header values are joined with commas, so one regex scan covers them
            // all.
            foreach (Match match in LinkRegex.Matches(string.Join(",", links)))
            {
                // For example, a response for page 3 stores its next cursor under page 4 and its
                // previous cursor under page 2, overwriting any earlier cursor stored there.
                var pageNumber = match.Groups["rel"].Value == "next" ? pageQuery.PageNumber + 1 : pageQuery.PageNumber - 1;
                // The cursor is URL-decoded because it was taken from inside a URL.
                knownPages[Key(query, pageNumber, pageQuery.PageSize)] = System.Net.WebUtility.UrlDecode(match.Groups["pageInfo"].Value);
            }
        }

        private static string Key(string query, int pageNumber, int pageSize)
        {
            return query + "|" + pageNumber + "|" + pageSize;
        }
    }
}
