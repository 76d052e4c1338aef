/*
 * Checks how each platform's API client turns paging, sorting and filters into a URL path with a
 * query string. Each check compares MakeQuery, or a hand-built FormattersCollection, with an exact
 * expected string. The cases cover WooCommerce, Fakturownia, Apilo, Shoper and ShopGold, including
 * parameter order, escaping, default values and the NotSupportedException raised for unsupported
 * input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using WeldeRia.MK.ECommerce.Fakturownia;
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;
using WeldeRia.MK.ECommerce.WooCommerceLegacy;
using Xunit;

namespace Backend.Tests.Core
{
    public class FormattersTests
    {
        /// <summary>
        /// Builds a PageQuery with at most one sort order, which is all these cases need.
        /// </summary>
        private static PageQuery Page(int number, int size, string order = null, SortDirection direction = SortDirection.Ascending)
        {
            var page = new PageQuery(number, size);
            if (order != null)
                page.Order.Add(new SortOrder(order, direction));
            return page;
        }

        [Fact]
        public void WooCommerceQueryMapsSortNamesAndSkipsEmptyParts()
        {
            var api = new WooCommerceLegacyApi { Url = "shop.example" };
            var page = Page(2, 10, "Date", SortDirection.Descending);
            // Maps the model property name "Date" to the API's name; the expected string shows it
            // as orderby=date.
            page.MapToApiProperties<WeldeRia.MK.ECommerce.WooCommerceLegacy.Model.Order>();
            var filter = new FilterQuery("Name", "kubek niebieski");

            // The space is sent as '+'. The null and empty FilterQuery arguments add nothing, and
            // the extra QueryParameter goes last, as given.
            Assert.Equal("/orders?page=2&per_page=10&orderby=date&order=desc&search=kubek+niebieski&status=on-hold",
                api.MakeQuery("/orders", page, filter, null, new FilterQuery(), new QueryParameter("status", "on-hold")));
            // With no parts, the path comes back bare, without a '?'.
            Assert.Equal("/orders", api.MakeQuery("/orders"));
        }

        [Fact]
        public void FakturowniaQueryHasPeriodPageAndToken()
        {
            var api = new FakturowniaApi();
            var range = new FilterQuery("from", "2026-01-01");
            range.Filters.Add(new Filter("to", "2026-01-31"));

            // A from/to range becomes period=more plus date_from and date_to, and the token comes
            // last.
            Assert.Equal("/invoices.json?page=3&per_page=100&period=more&date_from=2026-01-01&date_to=2026-01-31&api_token=abc",
                api.MakeQuery("/invoices.json", Page(3, 100), range, new ApiToken("abc")));
            // An empty FilterQuery still adds the default period=this_month.
            Assert.Equal("/invoices.json?period=this_month", api.MakeQuery("/invoices.json", new FilterQuery()));
        }

        [Fact]
        public void FormatterMissingForTypeIsRefused()
        {
            // A bare Filter, not wrapped in a FilterQuery, has no formatter.
            Assert.Throws<NotSupportedException>(() => new FakturowniaApi().MakeQuery("/x", new Filter("a", 1)));
        }

        [Fact]
        public void ApiloQueryHasOffsetCamelCaseSortAndEqualityOnly()
        {
            var api = new WeldeRia.MK.ECommerce.Apilo.ApiloApi();
            var filters = new FilterQuery("sku", "A 1");
            filters.Filters.Add(new Filter("status", 1));
            // Here offset is (page − 1) × limit = (3 − 1) × 20 = 40. The sort value is the field
            // with the direction appended in camel case, "orderedAtDesc".
            Assert.Equal("/rest/api/orders/?limit=20&offset=40&sort=orderedAtDesc&sku=A+1&status=1",
                api.MakeQuery("/rest/api/orders/", Page(3, 20, "orderedAt", SortDirection.Descending), filters));
            // Apilo takes only equality filters, so the ">" operator is refused.
            Assert.Throws<NotSupportedException>(() => api.MakeQuery("/x", new FilterQuery { Filters = { new Filter("sku", ">", 1) } }));
        }

        [Fact]
        public void ShoperQueryHasJsonFiltersWithOperatorsAndQuotedStrings()
        {
            var api = new WeldeRia.MK.ECommerce.Shoper.ShoperApi();
            var filters = new FilterQuery("status_id", 2);
            filters.Filters.Add(new Filter("stock.code", "$like", "K\"1%"));

            // An equality filter is written as a bare value and an operator filter as a nested
            // object. The inner quote is escaped as \" before the whole JSON is percent-encoded.
            // ignoreCase lets upper- and lower-case hex digits in the escapes both match.
            Assert.Equal("orders?page=2&limit=5&order=name desc&filters=" + Uri.EscapeDataString("{\"status_id\":2,\"stock.code\":{\"$like\":\"K\\\"1%\"}}"),
                api.MakeQuery("orders", Page(2, 5, "name", SortDirection.Descending), filters), ignoreCase: true);
            // A default PageQuery gives page=1&limit=50, and an empty FilterQuery adds no filters
            // parameter.
            Assert.Equal("orders?page=1&limit=50", api.MakeQuery("orders", new PageQuery(), new FilterQuery()));

            // Dates, decimals and booleans are JSON literals, whatever the system's culture.
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under pl-PL, culture-bound formatting would write 60,5 and a local date form. The
            // expected string demands invariant JSON literals, with the date's space sent as '+'.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pl-PL");
            try
            {
                var literals = new FilterQuery("active", true);
                literals.Filters.Add(new Filter("date", "$gt", new DateTime(2026, 11, 3)));
                literals.Filters.Add(new Filter("sum", "$ge", 60.5m));
                Assert.Equal("orders?filters=" + Uri.EscapeDataString("{\"active\":true,\"date\":{\"$gt\":\"2026-11-03 00:00:00\"},\"sum\":{\"$ge\":60.5}}").Replace("%20", "+"),
                    api.MakeQuery("orders", literals), ignoreCase: true);
            }
            finally
            {
                // Restoring the culture in finally keeps later tests on this thread unaffected
                // even if an assertion fails.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ShopGoldQueryHasPageSizeOrderByAndSearch()
        {
            var formatters = new FormattersCollection(new Dictionary<Type, Func<IFormatter>>
            {
                { typeof(PageQuery), () => new WeldeRia.MK.ECommerce.ShopGold.Formatters.PageQueryFormatter() },
                { typeof(FilterQuery), () => new WeldeRia.MK.ECommerce.ShopGold.Formatters.FilterQueryFormatter() },
            });
            var filters = new FilterQuery("Name", "a b");
            filters.Filters.Add(new Filter("Code", "c"));

            Assert.Equal("page=1&pageSize=10&orderby=orders_status_id", formatters.Format(Page(1, 10, "orders_status_id")));
            // Both filter values go into one search parameter joined by a comma, encoded as
            // lower-case %2c. The field names Name and Code do not appear.
            Assert.Equal("search=a+b%2cc", formatters.Format(filters));
        }
    }
}
