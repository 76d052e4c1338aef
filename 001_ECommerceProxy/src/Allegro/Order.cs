/*
 * Plain settable implementations of the generic order, order product and order status interfaces
 * for Allegro. OrderStatus.Repository is a fixed table that pairs numeric ids and Polish display
 * names with the fulfillment.status codes carried by CheckoutFormFulfillment.
 */
using System.Collections.Generic;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Allegro
{
    public class Order : IOrder
    {
        public string OrderId { get; set; }
        /// <summary>
        /// Dates are strings; nothing in this class parses or checks their format.
        /// </summary>
        public string Date { get; set; }
        public string DeliveryDate { get; set; }
        public int OrderStatusId { get; set; }
        public string UserId { get; set; }
        public string Email { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Total, TotalPaid and TotalShipping are independent setters; nothing here checks that
        /// they agree.
        /// </summary>
        public decimal Total { get; set; }
        public decimal TotalPaid { get; set; }
        public decimal TotalShipping { get; set; }
        public int ProductsCount { get; set; }
        public string PaymentForm { get; set; }
        public string TransportationMethod { get; set; }
        public IAddress BillingAddress { get; set; }
        public IAddress DeliveryAddress { get; set; }
        public bool InvoiceRequired { get; set; }
        public string Currency { get; set; }
    }

    public class OrderProduct : IOrderProduct
    {
        public decimal Price { get; set; }
        public decimal Discount { get; set; }
        /// <summary>
        /// Decimal here, although Allegro line items carry int quantities.
        /// </summary>
        public decimal Quantity { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Ean { get; set; }
        /// <summary>
        /// Tax is text and TaxValue a decimal amount; they are set separately.
        /// </summary>
        public string Tax { get; set; }
        public decimal TaxValue { get; set; }
        public string Unit { get; set; }
    }

    /// <summary>
    /// Statusy realizacji zamówień Allegro (fulfillment.status)
    /// </summary>
    public class OrderStatus : IOrderStatus
    {
        /// <summary>
        /// Internal, so code outside this assembly can only read statuses from Repository and
        /// cannot create new ones.
        /// </summary>
        internal OrderStatus(int id, string name, string code)
        {
            Id = id;
            Name = name;
            Code = code;
        }

        /// <summary>
        /// Expression-bodied, so each access builds a new list and changes made to one copy never
        /// reach later reads. Id 0 carries a null Code, unlike ids 1 to 9.
        /// </summary>
        public static IEnumerable<OrderStatus> Repository => new List<OrderStatus>
        {
            new OrderStatus(0, "Dowolne", null),
            new OrderStatus(1, "Nowe", "NEW"),
            new OrderStatus(2, "W realizacji", "PROCESSING"),
            new OrderStatus(3, "Gotowe do wysyłki", "READY_FOR_SHIPMENT"),
            new OrderStatus(4, "Gotowe do odbioru", "READY_FOR_PICKUP"),
            new OrderStatus(5, "Wysłane", "SENT"),
            new OrderStatus(6, "Odebrane", "PICKED_UP"),
            new OrderStatus(7, "Anulowane", "CANCELLED"),
            new OrderStatus(8, "Wstrzymane", "SUSPENDED"),
            new OrderStatus(9, "Zwrócone", "RETURNED")
        };

        public int Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }
    }
}
