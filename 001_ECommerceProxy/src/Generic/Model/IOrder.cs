/*
 * Platform-neutral view of an order. Dates stay as strings. Payment form, transportation method
 * and currency are text values, not ids, and InvoiceRequired is a flag that each implementation
 * derives in its own way.
 */
namespace WeldeRia.MK.ECommerce.Generic.Model
{
    public interface IOrder
    {
        string OrderId { get; }
        string Date { get; }
        string DeliveryDate { get; }
        int OrderStatusId { get; }
        string UserId { get; }
        string Email { get; }
        string Notes { get; }
        decimal Total { get; }
        decimal TotalPaid { get; }
        decimal TotalShipping { get; }
        int ProductsCount { get; }
        string PaymentForm { get; }
        string TransportationMethod { get; }
        IAddress BillingAddress { get; }
        IAddress DeliveryAddress { get; }
        bool InvoiceRequired { get; }
        string Currency { get; }
    }
}
