/*
 * Paging and sort request, which defaults to page 1 with 50 items per page.
 */
using System.Collections.Generic;
using WeldeRia.MK.ECommerce.Generic.Formatters;

namespace WeldeRia.MK.ECommerce.Generic.Model
{
    /// <summary>
    /// Strona wyników: numer (od 1), rozmiar i kolejność
    /// </summary>
    public class PageQuery : IUrlFormattable
    {
        public PageQuery()
        {
        }

        public PageQuery(int pageNumber, int pageSize)
        {
            PageNumber = pageNumber;
            PageSize = pageSize;
        }

        public int PageNumber { get; set; } = 1;

        public int PageSize { get; set; } = 50;

        /// <summary>
        /// Zero-based index of the page's first item: page 3 of size 50 gives (3-1)*50 = 100, and
        /// page 0 gives -50.
        /// </summary>
        public int Offset => (PageNumber - 1) * PageSize;

        public ICollection<SortOrder> Order { get; } = new List<SortOrder>();
    }
}
