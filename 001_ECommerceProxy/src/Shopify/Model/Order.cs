/*
 * Shopify order JSON exposed as IOrder. Status, paid amount, shipping total and transport method
 * are derived from raw fields. Addresses stay Shopify Address objects and reach IOrder through
 * explicit members. OrderBy gives the API names of the fields usable for sorting.
 */
using System.Linq;
using System.Runtime.Serialization;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Shopify.Model
{
    [DataContract]
    public class Order : IOrder
    {
        [DataMember(Name = "id"), OrderBy("id")]
        public string OrderId { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Kept as the raw created_at text and not reformatted.
        /// </summary>
        [DataMember(Name = "created_at"), OrderBy("created_at")]
        public string Date { get; set; }

        public string DeliveryDate => null;

        [DataMember(Name = "closed_at")]
        public string ClosedAt { get; set; }

        [DataMember(Name = "cancelled_at")]
        public string CancelledAt { get; set; }

        /// <summary>
        /// Cancellation takes precedence over closing: an order with both dates gives 3, closed
        /// only gives 2, and neither gives 1.
        /// </summary>
        public int OrderStatusId => CancelledAt != null ? 3 : ClosedAt != null ? 2 : 1;

        [DataMember(Name = "customer")]
        public Customer Customer { get; set; }

        [DataMember(Name = "client_details")]
        public ClientDetails ClientDetails { get; set; }

        /// <summary>
        /// Null when the order has no customer object.
        /// </summary>
        public string UserId => Customer?.Id;

        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "note")]
        public string Notes { get; set; }

        [DataMember(Name = "total_price"), OrderBy("total_price")]
        public decimal Total { get; set; }

        [DataMember(Name = "financial_status")]
        public string FinancialStatus { get; set; }

        /// <summary>
        /// Only the exact status "paid" gives the full total. "partially_paid" or any other value
        /// gives 0.
        /// </summary>
        public decimal TotalPaid => FinancialStatus == "paid" ? Total : decimal.Zero;

        [DataMember(Name = "shipping_lines")]
        public ShippingLine[] ShippingLines { get; set; } = new ShippingLine[0];

        /// <summary>
        /// Sums all shipping line prices. TransportationMethod uses only the first line's title and
        /// is null when there are no lines.
        /// </summary>
        public decimal TotalShipping => ShippingLines.Sum(o => o.Price);

        [DataMember(Name = "line_items")]
        public LineItem[] LineItems { get; set; } = new LineItem[0];

        public int ProductsCount => LineItems.Length;

        [DataMember(Name = "gateway")]
        public string PaymentForm { get; set; }

        public string TransportationMethod => ShippingLines.FirstOrDefault()?.Title;

        [DataMember(Name = "billing_address")]
        public Address BillingAddress { get; set; }

        /// <summary>
        /// Explicit members return the same objects typed as IAddress. Code using Order directly
        /// still sees Shopify fields such as Address1.
        /// </summary>
        IAddress IOrder.BillingAddress => BillingAddress;

        [DataMember(Name = "shipping_address")]
        public Address DeliveryAddress { get; set; }

        IAddress IOrder.DeliveryAddress => DeliveryAddress;

        public bool InvoiceRequired => false;

        [DataMember(Name = "currency")]
        public string Currency { get; set; }
    }

    [DataContract]
    public class ShippingLine
    {
        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "price")]
        public decimal Price { get; set; }
    }
}
