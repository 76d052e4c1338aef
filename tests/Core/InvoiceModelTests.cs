/*
 * Checks invoice models of FakturaXL and Fakturownia: how positions are grouped into per-rate tax
 * summary lines, how a FakturaXL response code is checked, and that a FakturaXL request written to
 * XML reads back unchanged. Summary renders each line as rate:net/tax/gross, so one string
 * comparison checks order, grouping and sums.
 */
using System.Linq;
using WeldeRia.MK.ECommerce.FakturaXL.Model;
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Model;
using Xunit;

namespace Backend.Tests.Core
{
    public class InvoiceModelTests
    {
        private static string Summary(IInvoiceTaxSummaryLine[] lines)
        {
            // The rate is printed with format "0", so the exempt group shows as -1.
            return string.Join(";", lines.Select(o => $"{o.Rate:0}:{o.Net:0.00}/{o.Tax:0.00}/{o.Gross:0.00}"));
        }

        [Fact]
        public void FakturaXLTaxSummaryGroupsRatesAndExemptLines()
        {
            var invoice = new DokumentOdczytajResponse
            {
                FakturaPozycja = new[]
                {
                    new FakturaPozycja { Vat = "23", WartoscNetto = 100m, WartoscBrutto = 123m },
                    new FakturaPozycja { Vat = "8", WartoscNetto = 50m, WartoscBrutto = 54m },
                    new FakturaPozycja { Vat = "23", WartoscNetto = 10m, WartoscBrutto = 12.3m },
                    new FakturaPozycja { Vat = "zw", WartoscNetto = 7m, WartoscBrutto = 7m },
                    new FakturaPozycja { Vat = "np", WartoscNetto = 1m, WartoscBrutto = 1m },
                }
            };

            // Trace: the two 23 lines give net 100 + 10 = 110, gross 123 + 12.3 = 135.3 and tax
            // 25.3. The 8 line gives tax 54 − 50 = 4. "zw" falls into the -1 group. The "np" line
            // appears nowhere in the expected string, and groups keep their order of first
            // appearance.
            Assert.Equal("23:110.00/25.30/135.30;8:50.00/4.00/54.00;-1:7.00/0.00/7.00", Summary(invoice.TaxSummaryLines));
        }

        [Fact]
        public void FakturowniaTaxSummaryComputesUnknownRateFromAmounts()
        {
            var invoice = new WeldeRia.MK.ECommerce.Fakturownia.Model.Invoice
            {
                Positions = new[]
                {
                    new WeldeRia.MK.ECommerce.Fakturownia.Model.Position { Rate = "23", TotalPriceNet = 100m, TotalPriceTax = 23m },
                    new WeldeRia.MK.ECommerce.Fakturownia.Model.Position { Rate = "zw", TotalPriceNet = 20m, TotalPriceTax = 0m },
                    new WeldeRia.MK.ECommerce.Fakturownia.Model.Position { Rate = "disabled", TotalPriceNet = 50m, TotalPriceTax = 4m },
                    new WeldeRia.MK.ECommerce.Fakturownia.Model.Position { Rate = "8", TotalPriceNet = 10m, TotalPriceTax = 0.8m },
                    new WeldeRia.MK.ECommerce.Fakturownia.Model.Position { Rate = "disabled", TotalPriceNet = 0m, TotalPriceTax = 0m },
                }
            };

            // The first "disabled" line gets its rate from its amounts, 4 / 50 = 8%, and joins the
            // 8 group: net 50 + 10 = 60, tax 4 + 0.8 = 4.8, gross 64.8. The zero-amount "disabled"
            // line yields no group. The 8 group comes after -1 because its first line follows the
            // "zw" line.
            Assert.Equal("23:100.00/23.00/123.00;-1:20.00/0.00/20.00;8:60.00/4.80/64.80", Summary(invoice.TaxSummaryLines));
        }

        [Fact]
        public void FakturaXLResponseCodeOtherThanSuccessIsAnError()
        {
            // Codes 5 and 32 pass without an exception; code 3 throws with the message checked
            // below.
            new Dokument { Kod = 5 }.SprawdzKod();
            new Dokument { Kod = 32 }.SprawdzKod();
            Assert.Equal("Nie istnieje taki api_token",
                Assert.Throws<ECommerceException>(() => new Dokument { Kod = 3 }.SprawdzKod()).Message);
        }

        [Fact]
        public void FakturaXLXmlRoundTripKeepsElementsWithoutDeclaration()
        {
            // The written XML starts directly with the dokument root element, without an XML
            // declaration.
            var xml = new ListaDokumentowRequest { ApiToken = "t1", DataOd = "2026-01-01", DataDo = "2026-01-31" }.WriteFakturaXLObject();

            Assert.StartsWith("<dokument>", xml.Trim());
            Assert.Contains("<data_od>2026-01-01</data_od>", xml);
            var read = xml.ReadFakturaXLObject<ListaDokumentowRequest>();
            Assert.Equal(new[] { "t1", "2026-01-01", "2026-01-31" }, new[] { read.ApiToken, read.DataOd, read.DataDo });
        }
    }
}
