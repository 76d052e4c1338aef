/*
 * Holds one page of results. Either the deserializer fills the settable properties, or the second
 * constructor pages a full in-memory list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Generic
{
    public class PageResponse<T> : IPageResponse<T>
    {
        public PageResponse()
        {
        }

        /// <summary>
        /// Stronicowanie w pamięci: wybiera ze wszystkich elementów stronę wskazaną przez pageQuery
        /// </summary>
        public PageResponse(PageQuery pageQuery, IEnumerable<T> items)
        {
            // Null items count as empty. The items are materialized once, so counting and slicing
            // do not enumerate the source twice.
            var all = (items ?? Enumerable.Empty<T>()).ToArray();
            Count = all.Length;
            Page = pageQuery.PageNumber;
            // Rounds up, so 101 items at 50 per page give 3 pages and no items give 0. PageSize 0
            // throws DivideByZeroException from the decimal division.
            Pages = (int)Math.Ceiling((decimal)Count / pageQuery.PageSize);
            // A page past the end yields an empty List, while Page still reports the requested
            // number.
            List = all.Skip(pageQuery.Offset).Take(pageQuery.PageSize).ToArray();
        }

        public int Count { get; set; }

        public int Page { get; set; }

        public int Pages { get; set; }

        public T[] List { get; set; }
    }
}
