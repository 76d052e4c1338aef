/*
 * One per-rate line of an invoice's tax summary, built by Invoice.TaxSummaryLines.
 */
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Fakturownia.Model
{
    public class InvoiceTaxSummaryLine : IInvoiceTaxSummaryLine
    {
        public decimal Net { get; set; }
        public decimal Tax { get; set; }
        public decimal Rate { get; set; }
        /// <summary>
        /// Computed from Net + Tax on each read, not stored; for the exempt group, Rate is -1.
        /// </summary>
        public decimal Gross
        {
            get
            {
                return Net + Tax;
            }
        }
    }
}
