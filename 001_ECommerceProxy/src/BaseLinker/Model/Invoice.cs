/*
 * Maps an invoice from the BaseLinker JSON onto IInvoice. Unix-time fields become "yyyy-MM-dd"
 * strings, and the flat invoice_* fields are combined into a billing address. Item lines are
 * grouped by VAT rate into a tax summary. Derived properties are recomputed on every read and keep
 * no state of their own.
 */
using System.Linq;
using System.Runtime.Serialization;
using WeldeRia.MK.ECommerce.Fakturownia.Model;
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.BaseLinker.Model
{
    [DataContract]
    public class Invoice : IInvoice
    {
        [DataMember(Name = "invoice_id")]
        public int InvoiceId { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "number")]
        public string Number { get; set; }

        [DataMember(Name = "date_add")]
        public long DateAddUnixTimeFormat { get; set; }

        [DataMember(Name = "date_sell")]
        public long DateSell { get; set; }

        [DataMember(Name = "date_pay_to")]
        public long DatePayTo { get; set; }

        /// <summary>
        /// Date and SaleDate convert the stored timestamp even when it is 0. PaymentDue instead
        /// treats 0 as "no due date" and returns null.
        /// </summary>
        public string Date => DateAddUnixTimeFormat.UnixTimeStampToDateTime().ToString("yyyy-MM-dd");

        public string SaleDate => DateSell.UnixTimeStampToDateTime().ToString("yyyy-MM-dd");

        public string PaymentDue => DatePayTo == 0 ? null : DatePayTo.UnixTimeStampToDateTime().ToString("yyyy-MM-dd");

        [DataMember(Name = "total_price_brutto")]
        public decimal Total { get; set; }

        [DataMember(Name = "payment")]
        public string PaymentForm { get; set; }

        [DataMember(Name = "currency")]
        public string Currency { get; set; }

        [DataMember(Name = "exchange_rate")]
        public string ExchangeRate { get; set; }

        [DataMember(Name = "exchange_info")]
        public string ExchangeRateCurrencyTable { get; set; }

        [DataMember(Name = "exchange_date")]
        public string ExchangeRateCurrencyTableDate { get; set; }

        [DataMember(Name = "invoice_fullname")]
        public string InvoiceFullname { get; set; }

        [DataMember(Name = "invoice_company")]
        public string InvoiceCompany { get; set; }

        [DataMember(Name = "invoice_nip")]
        public string InvoiceNip { get; set; }

        [DataMember(Name = "invoice_address")]
        public string InvoiceAddress { get; set; }

        [DataMember(Name = "invoice_city")]
        public string InvoiceCity { get; set; }

        [DataMember(Name = "invoice_postcode")]
        public string InvoicePostcode { get; set; }

        [DataMember(Name = "invoice_country")]
        public string InvoiceCountry { get; set; }

        /// <summary>
        /// A new Address is built on each read, so changes made to the returned object are not
        /// kept.
        /// </summary>
        public IAddress BillingAddress => new Address
        {
            Name = InvoiceFullname, Company = InvoiceCompany, TaxIdentificationNumber = InvoiceNip, Street = InvoiceAddress,
            City = InvoiceCity, Postcode = InvoicePostcode, Country = InvoiceCountry
        };

        /// <summary>
        /// Only the exact type text "correcting" marks a correction. Any other value, including
        /// null, means a regular invoice.
        /// </summary>
        public bool IsCorrection => Type == "correcting";

        [DataMember(Name = "correcting_to_invoice_id")]
        public int CorrectingToInvoiceId { get; set; }

        /// <summary>
        /// Pozycje korekty są stanem po korekcie: trzeba do nich dodać pozycje faktury korygowanej z przeciwnym znakiem
        /// </summary>
        [DataMember(Name = "correcting_items")]
        public bool CorrectingItems { get; set; }

        [DataMember(Name = "ksef_number")]
        public string GovernmentNumber { get; set; }

        [DataMember(Name = "ksef_date")]
        public string GovernmentDate { get; set; }

        /// <summary>
        /// On instances created with new, the initializer leaves an empty array, so TaxSummaryLines
        /// then returns an empty array.
        /// </summary>
        [DataMember(Name = "items")]
        public InvoiceItem[] Items { get; set; } = new InvoiceItem[0];

        /// <summary>
        /// Produces one line per distinct TaxRate, including -1 for "zw". Net sums unit net price
        /// times quantity, and Tax sums the unit gross-minus-net difference times quantity, with no
        /// rounding. Example at rate 23: items with net 100, gross 123, quantity 2 and net 50,
        /// gross 61.50, quantity 1 give Net 250 and Tax 57.50. A new array is built on every read.
        /// </summary>
        public IInvoiceTaxSummaryLine[] TaxSummaryLines => Items
            .GroupBy(o => o.TaxRate)
            .Select(g => new InvoiceTaxSummaryLine
            {
                Rate = g.Key,
                Net = g.Sum(o => o.PriceNet * o.Quantity),
                Tax = g.Sum(o => (o.PriceGross - o.PriceNet) * o.Quantity)
            })
            .ToArray();
    }

    [DataContract]
    public class InvoiceItem
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "sku")]
        public string Sku { get; set; }

        [DataMember(Name = "ean")]
        public string Ean { get; set; }

        [DataMember(Name = "price_brutto")]
        public decimal PriceGross { get; set; }

        [DataMember(Name = "price_netto")]
        public decimal PriceNet { get; set; }

        /// <summary>
        /// Stawka VAT; -1 to "zw"
        /// </summary>
        [DataMember(Name = "tax_rate")]
        public decimal TaxRate { get; set; }

        [DataMember(Name = "quantity")]
        public decimal Quantity { get; set; }
    }
}
