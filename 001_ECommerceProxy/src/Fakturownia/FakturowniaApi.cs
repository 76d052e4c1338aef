/*
 * Client for the Fakturownia HTTP API. It reads invoices, with their positions, as JSON via GET.
 * Login wraps the login value in an ApiToken. Formatters maps ApiToken, FilterQuery, PageQuery and
 * QueryParameter to the formatters that turn each into query-string text. GetInvoices asks the API
 * for pages of at most 100 items; for larger page sizes it calls itself once per needed 100-item
 * page and cuts the requested window out of the combined result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using WeldeRia.MK.ECommerce.Fakturownia.Formatters;
using WeldeRia.MK.ECommerce.Fakturownia.Model;
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Fakturownia
{
    public class FakturowniaApi : IApi, IApiInvoices
    {
        public FakturowniaApi()
        {
            // Process-wide setting that also affects every other HTTP connection in the
            // application.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }
        public bool Diagnostics { get; set; }
        public int Instance { get; set; }

        public ApiToken ApiToken { get; set; }

        private string url;
        public string Url
        {
            get { return url; }
            set { 
                url = value; 
                url = url?.TrimEnd('/');
                if(!String.IsNullOrEmpty(url)
                    && !url.ToLower().StartsWith("https://") && !url.ToLower().StartsWith("http://"))
                {
                    url = "https://" + url;
                }
            }
        }

        public FormattersCollection Formatters
        {
            get
            {
                // A new collection and new formatter factories are built on every read.
                return new FormattersCollection(new Dictionary<Type, Func<IFormatter>>
                {
                    { typeof(ApiToken), () => new ApiTokenFormatter() },

                    { typeof(FilterQuery), () => new FilterQueryFormatter() },
                    { typeof(PageQuery), () => new PageQueryFormatter() },
                    { typeof(QueryParameter), () => new QueryParameterFormatter() }
                });
            }
        }

        public bool Login(string userLogin, string password)
        {
            ApiToken = new ApiToken(userLogin);
            return true;
        }

        public bool Logout()
        {
            return true;
        }

        public bool Forget()
        {
            return true;
        }


        public IPageResponse<IInvoice> GetInvoices(PageQuery pageQuery, FilterQuery filterQuery)
        {
            // Page sizes above 100 are split into 100-item requests.
            if (pageQuery.PageSize > 100)
            {
                var res = new List<IInvoice>();

                // Example: PageNumber 2 and PageSize 150 give items 151 to 300, which fall in API
                // pages 2 and 3 (items 101 to 300).
                int firstItem = 1 + (pageQuery.PageNumber - 1) * pageQuery.PageSize;
                int lastItem = firstItem + pageQuery.PageSize - 1;
                int startPage = (int)Math.Floor((decimal)(firstItem - 1) / 100) + 1;
                int lastPage = (int)Math.Floor((decimal)(lastItem - 1) / 100) + 1;

                for (var i = startPage; i <= lastPage; i++)
                {
                    PageQuery page = new PageQuery() { PageNumber = i, PageSize = 100 };
                    var invoices = GetInvoices(page, filterQuery).List;
                    // Stops at the first empty page, so a request past the end returns fewer
                    // items.
                    if (!invoices.Any())
                        break;
                    res.AddRange(invoices);
                }
                // Skip removes the items before firstItem within the fetched range: 151 - 1 - 100
                // = 50, then 150 items are taken. Count and Pages are 0 because the total is not
                // known.
                return new PageResponse<IInvoice>() { Count = 0, List = res.Skip(firstItem - 1 - (startPage - 1) * 100).Take(pageQuery.PageSize).ToArray(), Page = pageQuery.PageNumber, Pages = 0 };
            }
            else
            {
                // Positions are requested so that TaxSummaryLines has lines to group.
                var response = Get<Invoice[]>(this.MakeQuery("/invoices.json", pageQuery, filterQuery, ApiToken,
                    new QueryParameter("include_positions", "true")));
                return new PageResponse<IInvoice>
                {
                    Count = 0,
                    List = response,
                    Page = pageQuery.PageNumber,
                    Pages = 0
                };
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when Url is null. Otherwise it deserializes the
        /// response body into TResponse with ReadObject.
        /// </summary>
        private TResponse Get<TResponse>(string resource)
        {
            if (Url == null)
            {
                throw new System.InvalidOperationException("Url not set");
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + '/' + resource);
            request.Method = "GET";
            using (System.Net.WebResponse response = request.GetResponse())
            {
                return response.ReadObject<TResponse>();
            }
        }
    }
}
