/*
 * Client for the FakturaXL HTTP API. It lists documents for a date range and reads each one in
 * full as an invoice. Login stores the token and loads the departments. GetInvoices fetches the
 * whole document list, pages it locally, then reads every document on the requested page. Every
 * call goes through the generic Post, which adds the token, waits per resource in Throttle, sends
 * the serialized body and checks the parsed response. The throttle map and the department array
 * are kept per instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

using WeldeRia.MK.ECommerce.FakturaXL.Generic;
using WeldeRia.MK.ECommerce.FakturaXL.Model;
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.FakturaXL
{
    public class FakturaXLApi : IApi, IApiInvoices
    {
        /// <summary>
        /// Resource names appended to Url + "/api/". They also serve as keys of the throttle map
        /// and as the cases Throttle switches on.
        /// </summary>
        private const string DOKUMENT_LISTA_DZIALOW = "dokument_lista_dzialow.php";
        private const string LISTA_DOKUMENTOW = "lista_dokumentow.php";
        private const string DOKUMENT_ODCZYTAJ = "dokument_odczytaj.php";

        /// <summary>
        /// Time of the last request per resource, read and updated only by Throttle.
        /// </summary>
        private readonly IDictionary<string, DateTime> throttleMap;

        /// <summary>
        /// Filled by Login and reset to an empty array by Logout and Forget.
        /// </summary>
        private Dzial[] departments;

        public FakturaXLApi()
        {
            this.throttleMap = new Dictionary<string, DateTime>();
            this.departments = new Dzial[0];
            // ServicePointManager is process-wide, so this setting also applies to every other
            // HTTP connection in the application.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }
        public bool Diagnostics { get; set; }
        public int Instance { get; set; }

        public string ApiToken { get; set; }

        private string url;
        public string Url
        {
            get
            {
                return url;
            }
            set
            {
                url = value;
                url = url?.TrimEnd('/');
                if (!String.IsNullOrEmpty(url)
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
                return new FormattersCollection();
            }
        }

        public bool Login(string userLogin, string password)
        {
            // The login value is what each request sends as its API token; the password is not
            // used.
            ApiToken = userLogin;
            // Url must already be set, since fetching departments posts at once and Post throws
            // when Url is null.
            this.departments = this.GetDepartments();
            return true;
        }

        public bool Logout()
        {
            this.departments = new Dzial[0];
            return true;
        }

        public bool Forget()
        {
            this.departments = new Dzial[0];
            return true;
        }

        public Dzial[] GetDepartments()
        {
            ListaDzialowRequest request = new ListaDzialowRequest();
            ListaDzialowResponse response = Post<ListaDzialowRequest, ListaDzialowResponse>(DOKUMENT_LISTA_DZIALOW, request);
            return response.Dzial;
        }

        public IPageResponse<IInvoice> GetInvoices(PageQuery pageQuery, FilterQuery filterQuery)
        {
            // Dates come from the filters named "from" and "to"; a missing one becomes an empty
            // string because Convert.ToString(null) returns String.Empty.
            ListaDokumentowRequest request = new ListaDokumentowRequest()
            {
                DataOd = Convert.ToString(filterQuery.Filters.FirstOrDefault(o => o.Field == "from")?.Value),
                DataDo = Convert.ToString(filterQuery.Filters.FirstOrDefault(o => o.Field == "to")?.Value),
                IdDzialyFirmy = "",
                WybranyTypDokumentu = ""
            };
            // The full list arrives in one call; paging is done locally with Skip/Take on the
            // result.
            var response = Post<ListaDokumentowRequest, ListaDokumentowResponse>(LISTA_DOKUMENTOW, request);
            IList<IInvoice> invoices = new List<IInvoice>();
            if (response.Dokument != null)
            {
                // Each document on the page costs one more request, throttled to one second apart,
                // so a page of 20 takes roughly 20 seconds.
                foreach (ListaDokumentowItem document in response.Dokument.Skip(pageQuery.Offset)
                    .Take(pageQuery.PageSize))
                {
                    DokumentOdczytajResponse docResponse = Post<DokumentOdczytajRequest, DokumentOdczytajResponse>(DOKUMENT_ODCZYTAJ,
                        new DokumentOdczytajRequest(document.Id));
                    docResponse.InvoiceId = document.Id;
                    invoices.Add(docResponse);
                }
            }

            // Count is the length of the whole list, not of the page.
            PageResponse<IInvoice> res = new PageResponse<IInvoice>
            {
                Count = response.Dokument?.Length ?? 0,
                Page = pageQuery.PageNumber
            };
            // With 23 documents and PageSize 10, 23/10 = 2.3 rounds up to 3 pages. A PageSize of 0
            // makes the decimal division throw DivideByZeroException.
            res.Pages = (int)Math.Ceiling(res.Count / (decimal)pageQuery.PageSize);
            res.List = invoices.ToArray();
            return res;
        }

        private TResponse Post<TRequest, TResponse>(string resource, TRequest request)
            where TRequest : IRequest
            where TResponse : IResponse
        {
            request.ApiToken = ApiToken;

            // The wait happens before the request is created, so the interval is measured between
            // sends.
            this.Throttle(resource);

            // GetResponse is what actually sends the request. The response is disposed once it has
            // been parsed.
            using (var response = this.Post(resource, request).GetResponse())
            {
                var responseObject = response.ReadFakturaXLObject<TResponse>();
                responseObject.SprawdzKod();
                return responseObject;
            }
        }

        private WebRequest Post(string resource, object payload)
        {
            if (Url == null)
            {
                throw new InvalidOperationException("Url not set");
            }
            WebRequest request = WebRequest.Create(Url + "/api/" + resource);

            request.Method = "POST";

            if (payload != null)
            {
                string dataObject = payload.WriteFakturaXLObject();
                byte[] bodyPayload = System.Text.Encoding.UTF8.GetBytes(dataObject);
                // ContentLength has to be set before GetRequestStream is opened; the byte count of
                // the UTF-8 body is used, not the string length.
                request.ContentLength = bodyPayload.Length;

                using (var streamWriter = request.GetRequestStream())
                {
                    streamWriter.Write(bodyPayload, 0, bodyPayload.Length);
                    streamWriter.Close();
                }
            }

            return request;
        }

        /// <summary>
        /// Enforces a minimum gap per resource: 5 seconds for the document list and 1 second for
        /// the other two. If the list was last called at 10:00:00 and is called again at 10:00:02,
        /// the method sleeps 3 seconds.
        /// </summary>
        private void Throttle(string resource)
        {
            DateTime now = DateTime.Now;
            if (throttleMap.ContainsKey(resource))
            {
                var lastCall = throttleMap[resource];
                TimeSpan shouldWait = TimeSpan.Zero;
                switch (resource)
                {
                    case DOKUMENT_LISTA_DZIALOW:
                        shouldWait = new TimeSpan(0, 0, 1);
                        break;
                    case LISTA_DOKUMENTOW:
                        shouldWait = new TimeSpan(0, 0, 5);
                        break;
                    case DOKUMENT_ODCZYTAJ:
                        shouldWait = new TimeSpan(0, 0, 1);
                        break;
                }
                // A resource with no case keeps a zero interval, so waitTime is negative and no
                // sleep occurs.
                TimeSpan waitTime = lastCall + shouldWait - now;
                if (waitTime.TotalMilliseconds > 0)
                {
                    Thread.Sleep(waitTime);
                }
                // The time is stored after sleeping, so the next gap is counted from the actual
                // send.
                throttleMap[resource] = DateTime.Now;
            }
            else
            {
                // The first call to each resource never waits.
                throttleMap.Add(resource, now);
            }
        }
    }
}
