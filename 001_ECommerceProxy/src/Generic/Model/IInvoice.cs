/*
 * Platform-neutral view of an invoice. Dates, due date and exchange-rate fields are strings, kept
 * in whatever form the platform sent them. Total and the tax summary lines are decimals.
 */
namespace WeldeRia.MK.ECommerce.Generic.Model
{
    public interface IInvoice
    {
        int InvoiceId { get; }
        string Number { get; }
        string Date { get; }
        string SaleDate { get; }
        decimal Total { get; }
        string PaymentForm { get; }
        string PaymentDue { get; }
        IAddress BillingAddress { get; }
        string Currency { get; }
        string ExchangeRate { get; }
        string ExchangeRateCurrencyTable { get; }
        string ExchangeRateCurrencyTableDate { get; }
        bool IsCorrection { get; }
        string GovernmentNumber { get; }
        string GovernmentDate { get; }
        IInvoiceTaxSummaryLine[] TaxSummaryLines { get; }
    }
}
