/*
 * One tax-rate line of an invoice summary: net, tax, gross and rate.
 */
namespace WeldeRia.MK.ECommerce.Generic.Model
{
    public interface IInvoiceTaxSummaryLine
    {
        decimal Net { get; }
        decimal Tax { get; }
        decimal Gross { get; }
        decimal Rate { get; }
    }
}
