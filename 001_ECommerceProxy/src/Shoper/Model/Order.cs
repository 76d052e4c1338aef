/*
 * JSON model of a shop order that implements IOrder. Under DataContract only DataMember properties
 * are bound, so ProductsCount, PaymentForm, TransportationMethod and Currency stay at their
 * defaults unless code assigns them. The nullable payment, shipping and currency ids are the only
 * links to those lookups. OrderBy names let generic sort and filter fields map to API field names.
 */
using System.Runtime.Serialization;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Shoper.Model
{
    [DataContract]
    public class Order : IOrder
    {
        [DataMember(Name = "order_id"), OrderBy("order_id")]
        public string OrderId { get; set; }

        [DataMember(Name = "date"), OrderBy("date")]
        public string Date { get; set; }

        [DataMember(Name = "delivery_date")]
        public string DeliveryDate { get; set; }

        [DataMember(Name = "status_id"), OrderBy("status_id")]
        public int OrderStatusId { get; set; }

        [DataMember(Name = "user_id")]
        public string UserId { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "notes")]
        public string Notes { get; set; }

        [DataMember(Name = "sum"), OrderBy("sum")]
        public decimal Total { get; set; }

        [DataMember(Name = "paid")]
        public decimal TotalPaid { get; set; }

        [DataMember(Name = "shipping_cost")]
        public decimal TotalShipping { get; set; }

        public int ProductsCount { get; set; }

        /// <summary>
        /// Nullable, so a JSON null gives null instead of a conversion error; the same applies to
        /// ShippingId and CurrencyId.
        /// </summary>
        [DataMember(Name = "payment_id")]
        public int? PaymentId { get; set; }

        public string PaymentForm { get; set; }

        [DataMember(Name = "shipping_id")]
        public int? ShippingId { get; set; }

        public string TransportationMethod { get; set; }

        [DataMember(Name = "currency_id")]
        public int? CurrencyId { get; set; }

        public string Currency { get; set; }

        [DataMember(Name = "billingAddress")]
        public OrderAddress BillingAddress { get; set; }

        /// <summary>
        /// Explicit interface members expose the concrete addresses as IAddress, while the public
        /// properties keep the OrderAddress type that the deserializer needs.
        /// </summary>
        IAddress IOrder.BillingAddress => BillingAddress;

        [DataMember(Name = "deliveryAddress")]
        public OrderAddress DeliveryAddress { get; set; }

        IAddress IOrder.DeliveryAddress => DeliveryAddress;

        /// <summary>
        /// An invoice counts as required only when the billing address has a non-empty tax id; a
        /// missing billing address gives false.
        /// </summary>
        public bool InvoiceRequired => !string.IsNullOrEmpty(BillingAddress?.TaxIdentificationNumber);
    }

    [DataContract]
    public class OrderAddress : IAddress
    {
        [DataMember(Name = "firstname")]
        public string FirstName { get; set; }

        [DataMember(Name = "lastname")]
        public string LastName { get; set; }

        /// <summary>
        /// Last name comes first, and Trim drops the space left by a missing part: LastName "B"
        /// with FirstName "A" gives "B A", and FirstName null gives "B".
        /// </summary>
        public string Name => (LastName + " " + FirstName).Trim();

        [DataMember(Name = "company")]
        public string Company { get; set; }

        [DataMember(Name = "tax_id")]
        public string TaxIdentificationNumber { get; set; }

        [DataMember(Name = "street1")]
        public string Street1 { get; set; }

        [DataMember(Name = "street2")]
        public string Street2 { get; set; }

        /// <summary>
        /// Street2 follows Street1 after one space, trimmed when either part is empty.
        /// </summary>
        public string Street => (Street1 + " " + Street2).Trim();

        [DataMember(Name = "city")]
        public string City { get; set; }

        [DataMember(Name = "postcode")]
        public string Postcode { get; set; }

        [DataMember(Name = "country")]
        public string Country { get; set; }

        [DataMember(Name = "phone")]
        public string Phone { get; set; }
    }
}
