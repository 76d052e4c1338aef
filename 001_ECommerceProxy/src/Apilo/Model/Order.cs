/*
 * Data contracts for Apilo orders. Order carries the id and order date used in lists, and
 * OrdersList wraps a page of them. OrderDetailed adds what IOrder needs, deriving shipping total,
 * product count, notes and billing address from raw items and addresses. Payment form and carrier
 * names are looked up in ApiloApi's static lists at read time, so those lists must be filled
 * first. OrderItem exposes item price and tax through IOrderProduct.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Apilo.Model
{
    [DataContract]
    public class Order
    {
        [DataMember(Name = "id"), OrderBy("id")]
        public string OrderId { get; set; }

        [DataMember(Name = "orderedAt"), OrderBy("orderedAt")]
        public string Date { get; set; }
    }

    [DataContract]
    public class OrdersList
    {
        [DataMember(Name = "orders")]
        public Order[] Orders { get; set; } = new Order[0];

        [DataMember(Name = "totalCount")]
        public int TotalCount { get; set; }
    }

    [DataContract]
    public class OrderDetailed : Order, IOrder
    {
        /// <summary>
        /// Item type value for shipping lines, per the OrderItem.Type comment; TotalShipping and
        /// ProductsCount split the items on it.
        /// </summary>
        private const int ShippingItem = 2;

        /// <summary>
        /// Always null; no delivery date is read for Apilo orders.
        /// </summary>
        public string DeliveryDate => null;

        [DataMember(Name = "status")]
        public int OrderStatusId { get; set; }

        [DataMember(Name = "customerLogin")]
        public string UserId { get; set; }

        /// <summary>
        /// Null when the order has no customer address.
        /// </summary>
        public string Email => AddressCustomer?.Email;

        [DataMember(Name = "orderNotes")]
        public OrderNote[] OrderNotes { get; set; } = new OrderNote[0];

        /// <summary>
        /// Joins the comments with a newline. An empty array gives "", and a null Comment becomes
        /// an empty segment.
        /// </summary>
        public string Notes => string.Join("\n", OrderNotes.Select(o => o.Comment));

        [DataMember(Name = "originalAmountTotalWithTax")]
        public decimal Total { get; set; }

        [DataMember(Name = "originalAmountTotalPaid")]
        public decimal TotalPaid { get; set; }

        public decimal TotalShipping => OrderItems.Where(o => o.Type == ShippingItem).Sum(o => o.Price * o.Quantity);

        /// <summary>
        /// Counts item lines, not quantities, and counts every type other than 2. Example: product
        /// lines with quantities 3 and 1 give 2.
        /// </summary>
        public int ProductsCount => OrderItems.Count(o => o.Type != ShippingItem);

        [DataMember(Name = "paymentType")]
        public int PaymentType { get; set; }

        /// <summary>
        /// Null when no payment form with this id is in the list.
        /// </summary>
        public string PaymentForm => ApiloApi.PaymentForms.FirstOrDefault(o => o.Id == PaymentType)?.Name;

        [DataMember(Name = "carrierAccount")]
        public int CarrierAccount { get; set; }

        public string TransportationMethod => ApiloApi.CarrierAccounts.FirstOrDefault(o => o.Id == CarrierAccount)?.Name;

        [DataMember(Name = "addressCustomer")]
        public Address AddressCustomer { get; set; }

        [DataMember(Name = "addressInvoice")]
        public Address AddressInvoice { get; set; }

        [DataMember(Name = "addressDelivery")]
        public Address AddressDelivery { get; set; }

        /// <summary>
        /// Falls back to the customer address when there is no invoice address. DeliveryAddress has
        /// no fallback and can be null.
        /// </summary>
        public IAddress BillingAddress => AddressInvoice ?? AddressCustomer;

        public IAddress DeliveryAddress => AddressDelivery;

        [DataMember(Name = "isInvoice")]
        public bool InvoiceRequired { get; set; }

        [DataMember(Name = "originalCurrency")]
        public string Currency { get; set; }

        /// <summary>
        /// The initializer gives an empty list when the object is built in code; TotalShipping and
        /// ProductsCount both enumerate it.
        /// </summary>
        [DataMember(Name = "orderItems")]
        public List<OrderItem> OrderItems { get; set; } = new List<OrderItem>();
    }

    [DataContract]
    public class OrderNote
    {
        [DataMember(Name = "comment")]
        public string Comment { get; set; }
    }

    [DataContract]
    public class OrderItem : IOrderProduct
    {
        /// <summary>
        /// 1 - produkt, 2 - wysyłka
        /// </summary>
        [DataMember(Name = "type")]
        public int Type { get; set; }

        [DataMember(Name = "originalName")]
        public string Name { get; set; }

        [DataMember(Name = "sku")]
        public string Code { get; set; }

        [DataMember(Name = "ean")]
        public string Ean { get; set; }

        [DataMember(Name = "originalPriceWithTax")]
        public decimal Price { get; set; }

        [DataMember(Name = "originalPriceWithoutTax")]
        public decimal PriceWithoutTax { get; set; }

        /// <summary>
        /// Always 0; prices are taken as sent.
        /// </summary>
        public decimal Discount => 0;

        [DataMember(Name = "quantity")]
        public decimal Quantity { get; set; }

        [DataMember(Name = "tax")]
        public decimal TaxRate { get; set; }

        /// <summary>
        /// Formats with the current culture, so 5.5 may print as "5,5%" under a Polish culture;
        /// 23.00 gives "23%".
        /// </summary>
        public string Tax => TaxRate.ToString("0.##") + "%";

        /// <summary>
        /// Tax for the whole line. Example: price with tax 123.00, without tax 100.00 and quantity
        /// 2 give 46.00.
        /// </summary>
        public decimal TaxValue => (Price - PriceWithoutTax) * Quantity;

        [DataMember(Name = "unit")]
        public string Unit { get; set; }
    }

    [DataContract]
    public class Address : IAddress
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "companyName")]
        public string Company { get; set; }

        [DataMember(Name = "companyTaxNumber")]
        public string TaxIdentificationNumber { get; set; }

        [DataMember(Name = "streetName")]
        public string StreetName { get; set; }

        [DataMember(Name = "streetNumber")]
        public string StreetNumber { get; set; }

        /// <summary>
        /// Example: "Long" and "5" give "Long 5"; a missing number gives "Long".
        /// </summary>
        public string Street => (StreetName + " " + StreetNumber).Trim();

        [DataMember(Name = "city")]
        public string City { get; set; }

        [DataMember(Name = "zipCode")]
        public string Postcode { get; set; }

        [DataMember(Name = "country")]
        public string Country { get; set; }

        [DataMember(Name = "phone")]
        public string Phone { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }
    }
}
