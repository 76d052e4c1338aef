/*
 * Data contract for one Fakturownia invoice as read from JSON, exposed as IInvoice. Most
 * properties are DataMembers keyed by the JSON field names. BillingAddress, TaxSummaryLines and
 * IsCorrection are marked IgnoreDataMember and are computed from those fields on every read.
 * TaxSummaryLines groups the Position entries by tax rate into InvoiceTaxSummaryLine objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Fakturownia.Model
{
    [DataContract]
    public class Invoice : IInvoice
    {
        [DataMember(Name = "id")]
        public int InvoiceId { get; set; }

        [DataMember(Name = "user_id")]
        public long UserId { get; set; }

        [DataMember(Name = "number")]
        public string Number { get; set; }

        [DataMember(Name = "issue_date")]
        public string Date { get; set; }

        [DataMember(Name = "sell_date")]
        public string SaleDate { get; set; }

        [DataMember(Name = "price_gross")]
        public decimal Total { get; set; }

        [DataMember(Name = "payment_type")]
        public string PaymentForm { get; set; }

        [DataMember(Name = "payment_to")]
        public string PaymentDue { get; set; }

        [IgnoreDataMember]
        public IAddress BillingAddress
        {
            get
            {
                // A new Address is built on each read. The name is BuyerName, a space, then
                // BuyerFirstName, and Company is always empty.
                return new Address()
                {
                    City = this.BuyerCity,
                    Company = "",
                    Country = this.BuyerCountry,
                    Name = this.BuyerName + " " + this.BuyerFirstName,
                    Phone = this.BuyerPhone,
                    Postcode = this.BuyerPostCode,
                    Street = this.BuyerStreet,
                    TaxIdentificationNumber = this.BuyerTaxNo
                };
            }
        }

        [DataMember(Name = "buyer_email")]
        public string BuyerEmail { get; set; }

        [DataMember(Name = "buyer_phone")]
        public string BuyerPhone { get; set; }

        [DataMember(Name = "buyer_name")]
        public string BuyerName { get; set; }
        [DataMember(Name = "buyer_first_name")]
        public string BuyerFirstName { get; set; }

        [DataMember(Name = "buyer_tax_no")]
        public string BuyerTaxNo { get; set; }

        [DataMember(Name = "buyer_post_code")]
        public string BuyerPostCode { get; set; }

        [DataMember(Name = "buyer_city")]
        public string BuyerCity { get; set; }

        [DataMember(Name = "buyer_street")]
        public string BuyerStreet { get; set; }

        [DataMember(Name = "buyer_country")]
        public string BuyerCountry { get; set; }

        [DataMember(Name = "currency")]
        public string Currency { get; set; }

        [DataMember(Name = "positions")]
        public Position[] Positions { get; set; }

        [IgnoreDataMember]
        public IInvoiceTaxSummaryLine[] TaxSummaryLines
        {
            get
            {
                var res = new List<InvoiceTaxSummaryLine>();

                // Positions must be non-null, or the foreach throws NullReferenceException.
                foreach (var p in this.Positions)
                {
                    decimal tax;
                    // Parsing uses the current culture; when it fails, tax is 0 until a later
                    // branch sets it.
                    var rated = decimal.TryParse(p.Rate, out tax);

                    var net = p.TotalPriceNet;
                    var taxValue = p.TotalPriceTax;
                    var ok = false;
                    // "zw" is recorded with the rate -1 so that these lines form their own group.
                    if (p.Rate == "zw")
                    {
                        tax = -1;
                        ok = true;
                    }
                    else if (rated)
                    {
                        ok = true;
                    }
                    else if (net != 0)
                    {
                        // A rate that is neither "zw" nor numeric is derived from the amounts: net
                        // 200 and tax 46 give 46*100/200 = 23.
                        tax = (taxValue * 100) / net;
                        tax = Math.Round(tax, 0);
                        ok = true;
                    }

                    // A position whose rate is not numeric, not "zw", and whose net is 0 is left
                    // out of the summary.
                    if (ok)
                    {
                        // Positions with equal rates are merged: net 100/tax 23 and net 50/tax
                        // 11.5 at rate 23 give one line with net 150 and tax 34.5.
                        var existed = res.FirstOrDefault(o => o.Rate == tax);
                        if (existed == null)
                        {
                            res.Add(new InvoiceTaxSummaryLine
                            {
                                Net = net,
                                Tax = taxValue,
                                Rate = tax
                            });
                        }
                        else
                        {
                            existed.Net += net;
                            existed.Tax += taxValue;
                        }
                    }
                }
                return res.ToArray();
            }
        }

        [DataMember(Name = "exchange_rate")]
        public string ExchangeRate { get; set; }
        [DataMember(Name = "exchange_note")]
        public string ExchangeRateCurrencyTable { get; set; }
        [DataMember(Name = "exchange_date")]
        public string ExchangeRateCurrencyTableDate { get; set; }

        [DataMember(Name = "kind")]
        public string Kind { get; set; }

        /// <summary>
        /// True only when Kind is exactly "correction".
        /// </summary>
        [IgnoreDataMember]
        public bool IsCorrection { get { return Kind == "correction"; } }

        [DataMember(Name = "gov_id")]
        public string GovernmentNumber { get; set; }
        [DataMember(Name = "gov_send_date")]
        public string GovernmentDate { get; set; }
    }
}
