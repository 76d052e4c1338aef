/*
 * Maps BaseLinker order, order line and status JSON onto IOrder, IOrderProduct and IOrderStatus.
 * Timestamps become formatted strings, and the flat invoice_* and delivery_* fields become two
 * address objects. The order total and line VAT amounts are derived from gross unit prices.
 * Nothing is cached: each derived property recomputes from the current fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using WeldeRia.MK.ECommerce.Fakturownia.Model;
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.BaseLinker.Model
{
    [DataContract]
    public class Order : IOrder
    {
        [DataMember(Name = "order_id")]
        public string OrderId { get; set; }

        [DataMember(Name = "date_add")]
        public long DateAdd { get; set; }

        [DataMember(Name = "date_confirmed")]
        public long DateConfirmed { get; set; }

        /// <summary>
        /// This date includes hour and minute, unlike invoice dates. DateConfirmed stays a raw
        /// timestamp and is never formatted.
        /// </summary>
        public string Date => DateAdd.UnixTimeStampToDateTime().ToString("yyyy-MM-dd HH:mm");

        /// <summary>
        /// This model has no delivery date, so the value is always null.
        /// </summary>
        public string DeliveryDate => null;

        [DataMember(Name = "order_status_id")]
        public int OrderStatusId { get; set; }

        [DataMember(Name = "user_login")]
        public string UserId { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "user_comments")]
        public string Notes { get; set; }

        /// <summary>
        /// Sums gross unit price times quantity over the lines, then adds shipping. Nothing is
        /// subtracted, because Discount is 0. Example: 2 × 12.30 plus 1 × 5.00 plus delivery 15.00
        /// gives 44.60. TotalPaid comes from payment_done and is not checked against this sum.
        /// </summary>
        public decimal Total => Products.Sum(o => o.Price * o.Quantity) + TotalShipping;

        [DataMember(Name = "payment_done")]
        public decimal TotalPaid { get; set; }

        [DataMember(Name = "delivery_price")]
        public decimal TotalShipping { get; set; }

        public int ProductsCount => Products.Count;

        [DataMember(Name = "payment_method")]
        public string PaymentForm { get; set; }

        [DataMember(Name = "delivery_method")]
        public string TransportationMethod { get; set; }

        [DataMember(Name = "currency")]
        public string Currency { get; set; }

        [DataMember(Name = "want_invoice")]
        public string WantInvoice { get; set; }

        /// <summary>
        /// Only the exact string "1" counts. "0", an empty value or null all give false.
        /// </summary>
        public bool InvoiceRequired => WantInvoice == "1";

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

        [DataMember(Name = "phone")]
        public string Phone { get; set; }

        /// <summary>
        /// The order's single phone number goes into both the billing and the delivery address.
        /// Only the billing address carries a tax number.
        /// </summary>
        public IAddress BillingAddress => new Address
        {
            Name = InvoiceFullname, Company = InvoiceCompany, TaxIdentificationNumber = InvoiceNip, Street = InvoiceAddress,
            City = InvoiceCity, Postcode = InvoicePostcode, Country = InvoiceCountry, Phone = Phone
        };

        [DataMember(Name = "delivery_fullname")]
        public string DeliveryFullname { get; set; }

        [DataMember(Name = "delivery_company")]
        public string DeliveryCompany { get; set; }

        [DataMember(Name = "delivery_address")]
        public string DeliveryStreet { get; set; }

        [DataMember(Name = "delivery_city")]
        public string DeliveryCity { get; set; }

        [DataMember(Name = "delivery_postcode")]
        public string DeliveryPostcode { get; set; }

        [DataMember(Name = "delivery_country")]
        public string DeliveryCountry { get; set; }

        /// <summary>
        /// Like BillingAddress, this builds a new object on every read.
        /// </summary>
        public IAddress DeliveryAddress => new Address
        {
            Name = DeliveryFullname, Company = DeliveryCompany, Street = DeliveryStreet,
            City = DeliveryCity, Postcode = DeliveryPostcode, Country = DeliveryCountry, Phone = Phone
        };

        [DataMember(Name = "products")]
        public List<OrderProduct> Products { get; set; } = new List<OrderProduct>();
    }

    [DataContract]
    public class OrderProduct : IOrderProduct
    {
        [DataMember(Name = "product_id")]
        public string ProductId { get; set; }

        [DataMember(Name = "variant_id")]
        public string VariantId { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "sku")]
        public string Code { get; set; }

        [DataMember(Name = "ean")]
        public string Ean { get; set; }

        /// <summary>
        /// Cena jednostkowa brutto
        /// </summary>
        [DataMember(Name = "price_brutto")]
        public decimal Price { get; set; }

        /// <summary>
        /// Discounts are not read from BaseLinker, so this is always 0.
        /// </summary>
        public decimal Discount => 0;

        [DataMember(Name = "quantity")]
        public decimal Quantity { get; set; }

        [DataMember(Name = "tax_rate")]
        public decimal TaxRate { get; set; }

        /// <summary>
        /// A negative rate gives the "zw" label. Other rates print with up to two decimals and a
        /// percent sign, e.g. 23 → "23%" and 5.5 → "5.5%".
        /// </summary>
        public string Tax => TaxRate < 0 ? "zw" : TaxRate.ToString("0.##") + "%";

        /// <summary>
        /// Takes the VAT share out of a gross amount: gross × rate / (100 + rate), rounded to 2
        /// decimals. Example: price 10.00, quantity 3, rate 8 gives 30 × 8 / 108 = 2.222…, which
        /// rounds to 2.22. A negative rate returns 0 before the formula, so the "zw" marker never
        /// acts as a percentage.
        /// </summary>
        public decimal TaxValue => TaxRate < 0 ? 0 : Math.Round(Price * Quantity * TaxRate / (100 + TaxRate), 2);

        public string Unit => null;
    }

    /// <summary>
    /// Id and name of one BaseLinker order status, exposed as IOrderStatus.
    /// </summary>
    [DataContract]
    public class OrderStatus : IOrderStatus
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
