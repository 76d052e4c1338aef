/*
 * Checks two invoice APIs, FakturaXLApi and FakturowniaApi, against Server. Each test points the
 * client at Server.Url, logs in with a token the server accepts, and reads invoices through
 * GetInvoices, using Range to ask for a date range. The assertions cover paging, the billing
 * address, tax summaries per rate, corrections, and how a wrong token or a second client affects
 * the first. Summary turns tax lines into one comparable string.
 */
using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using WeldeRia.MK.ECommerce.FakturaXL;
using WeldeRia.MK.ECommerce.FakturaXL.Model;
using WeldeRia.MK.ECommerce.Fakturownia;
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Model;
using Xunit;

namespace Backend.Tests.Platforms
{
    public class InvoicesTests : StandInTest
    {
        private static FilterQuery Range(string from, string to)
        {
            // Range sends the dates as "from" and "to" filters in one FilterQuery.
            var range = new FilterQuery("from", from);
            range.Filters.Add(new Filter("to", to));
            return range;
        }

        private static string Summary(IInvoice invoice)
        {
            // Tax lines as rate:net/tax, rate with no decimals and amounts to two, joined by ";".
            return string.Join(";", invoice.TaxSummaryLines.Select(o => $"{o.Rate:0}:{o.Net:0.00}/{o.Tax:0.00}"));
        }

        [Fact]
        public void FakturaXLListsInvoicesOfRangeReadInFull()
        {
            var api = new FakturaXLApi { Url = Server.Url };
            Assert.True(api.Login("xl-token-1", ""));
            // Page 1 of size 1 of a range that holds two invoices.
            var page = api.GetInvoices(new PageQuery(1, 1), Range("2026-11-01", "2026-11-30"));

            Assert.Equal(new[] { 2, 2, 1 }, new[] { page.Count, page.Pages, page.List.Length });
            var invoice = page.List[0];
            Assert.Equal(new object[] { 501, "FV 1/11/2026", "2026-11-03", 177m, "PLN", "przelew", false, "6761234567-20261103-0A1B2C3D4E5F-01" },
                new object[] { invoice.InvoiceId, invoice.Number, invoice.Date, invoice.Total, invoice.Currency, invoice.PaymentForm, invoice.IsCorrection, invoice.GovernmentNumber });
            Assert.Equal("Kowalski Jan|Kowalski Sp. z o.o.|6761234567|30-001 Kraków", $"{invoice.BillingAddress.Name}|{invoice.BillingAddress.Company}|{invoice.BillingAddress.TaxIdentificationNumber}|{invoice.BillingAddress.Postcode} {invoice.BillingAddress.City}");
            Assert.Equal("23:100.00/23.00;8:50.00/4.00", Summary(invoice));
            // The list holds full DokumentOdczytajResponse objects, so the amount paid is present
            // without a second read.
            Assert.Equal("177.00", ((DokumentOdczytajResponse)invoice).KwotaOplacona);
        }

        [Fact]
        public void FakturaXLCodesOtherThanSuccessBecomeErrors()
        {
            var api = new FakturaXLApi { Url = Server.Url };
            Assert.True(api.Login("xl-token-1", ""));
            // Another client's login with another token leaves this client's token as it was.
            Assert.Equal("Nie istnieje taki api_token", Assert.Throws<ECommerceException>(() => new FakturaXLApi { Url = Server.Url }.Login("zly", "")).Message);
            Assert.Single(api.GetInvoices(new PageQuery(), Range("2026-12-01", "2026-12-31")).List);
            // A second client with the same token, too soon after the first: the service refuses with code 2.
            var other = new FakturaXLApi { Url = Server.Url, ApiToken = "xl-token-1" };
            // The service refuses the second client with code 2, and the client throws with the
            // service's message.
            Assert.StartsWith("Przekroczono ilość zapytań", Assert.Throws<ECommerceException>(() => other.GetInvoices(new PageQuery(), new FilterQuery())).Message);
        }

        [Fact]
        public void FakturowniaListsThisMonthOrRangeWithPositions()
        {
            var invoices = (JArray)Server.Store["fakturownia"]["invoices"];
            // Adds a copy of the first stored invoice with a new id, dated today.
            var current = (JObject)invoices[0].DeepClone();
            current["id"] = 9100;
            current["issue_date"] = DateTime.Today.ToString("yyyy-MM-dd");
            invoices.Add(current);
            var api = new FakturowniaApi { Url = Server.Url };
            Assert.True(api.Login("fk-token-1", ""));

            // Without a range only the current month is listed, so just the copy added above comes
            // back.
            Assert.Equal(9100, api.GetInvoices(new PageQuery(), new FilterQuery()).List.Single().InvoiceId);
            // Page 2 of size 2 within the range holds one invoice, the correction.
            var page = api.GetInvoices(new PageQuery(2, 2), Range("2026-10-01", "2026-11-30"));
            var correction = page.List.Single();
            Assert.Equal(new object[] { "FK 1/2026", true, -20m, "Nowak Ewa", "-1:-20.00/0.00" },
                new object[] { correction.Number, correction.IsCorrection, correction.Total, correction.BillingAddress.Name, Summary(correction) });
            var first = api.GetInvoices(new PageQuery(1, 2), Range("2026-10-01", "2026-11-30")).List[0];
            Assert.Equal("23:110.00/25.30", Summary(first));
            Assert.Equal("6761234567-20261015-AA11BB22CC33-01", first.GovernmentNumber);

            var other = new FakturowniaApi { Url = Server.Url };
            // The wrong token is not checked at login; the first call with it fails with
            // WebException.
            other.Login("zly", "");
            Assert.Throws<WebException>(() => other.GetInvoices(new PageQuery(), new FilterQuery()));
            // The first client's token and results are unchanged by the other client's failure.
            Assert.Single(api.GetInvoices(new PageQuery(), new FilterQuery()).List);
        }

        [Fact]
        public void FakturowniaPageOverHundredGathersTheCoveringPages()
        {
            var invoices = (JArray)Server.Store["fakturownia"]["invoices"];
            // 250 invoices with ids 10001 to 10250, all on one day inside the range, so the order
            // and split of pages can be checked.
            for (var i = 1; i <= 250; i++)
                invoices.Add(new JObject { ["id"] = 10000 + i, ["number"] = "FV " + i, ["issue_date"] = "2026-09-01", ["positions"] = new JArray() });
            var api = new FakturowniaApi { Url = Server.Url };
            api.Login("fk-token-1", "");

            // Page size 150: page 1 holds invoices 1 to 150 in order, page 2 the remaining 100.
            Assert.Equal(Enumerable.Range(1, 150), api.GetInvoices(new PageQuery(1, 150), Range("2026-09-01", "2026-09-30")).List.Select(o => o.InvoiceId - 10000));
            Assert.Equal(Enumerable.Range(151, 100), api.GetInvoices(new PageQuery(2, 150), Range("2026-09-01", "2026-09-30")).List.Select(o => o.InvoiceId - 10000));
        }
    }
}
