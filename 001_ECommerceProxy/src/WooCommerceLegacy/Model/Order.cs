/*
 * Maps a legacy API order onto the generic IOrder model. Raw fields are filled straight from the
 * data members, while the interface values are derived on each read: the status Id from the status
 * list, user and email from the nested customer, the paid amount from the payment details,
 * shipping from net plus tax, and the invoice flag from the billing tax number. Nothing is cached,
 * so every getter reflects the current raw values.
 */
using WeldeRia.MK.ECommerce.Generic.Model;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    [DataContract]
    public class Order : IOrder
    {
        [DataMember(Name = "id"), OrderBy("id")]
        public string OrderId { get; set; }

        [DataMember(Name = "created_at"), OrderBy("date")]
        public string Date { get; set; }

        /// <summary>
        /// DeliveryDate and Notes have no DataMember, so deserialization leaves them unset unless
        /// other code assigns them.
        /// </summary>
        public string DeliveryDate { get; set; }

        [DataMember(Name = "status")]
        public string OrderStatus { get; set; }

        public int OrderStatusId {
            get
            {
                // Compares the raw status code with the Code of each entry in the
                // WooCommerceLegacy status list; an unknown or missing status gives 0.
                var statuses = WooCommerceLegacy.OrderStatus.Repository;
                var status = statuses.FirstOrDefault((s) => s.Code == OrderStatus);
                if (status == null)
                    return 0;

                return status.Id;
            }
        }

        public string UserId
        {
            get
            {
                // Without a customer, the null long boxes to null and Convert.ToString returns an
                // empty string rather than null.
                return Convert.ToString(Customer?.Id);
            }
        }

        public string Email
        {
            get
            {
                return Customer?.Email;
            }
        }

        [DataMember(Name = "customer")]
        public Customer Customer { get; set; }

        public string Notes { get; set; }

        [DataMember(Name = "total")]
        public decimal Total { get; set; }

        public decimal TotalPaid
        {
            get
            {
                // The order total counts as paid only when Paid is true; missing payment details
                // or Paid false give 0.
                if (PaymentDetails?.Paid == true)
                    return Total;
                
                return decimal.Zero;
            }
        }

        [DataMember(Name = "total_shipping")]
        public decimal TotalShippingNet { get; set; }

        [DataMember(Name = "shipping_tax")]
        public decimal ShippingTax { get; set; }

        public decimal TotalShipping
        {
            get
            {
                // For example, 10.00 net shipping and 2.30 shipping tax give 12.30.
                return TotalShippingNet + ShippingTax;
            }
        }

        public int ProductsCount
        {
            get
            {
                // A missing line_items array counts as 0 products.
                if (LineItems == null)
                    return 0;
                else
                    return LineItems.Count();
            }
        }

        [DataMember(Name = "payment_details")]
        public PaymentDetails PaymentDetails { get; set; }

        public string PaymentForm
        {
            get
            {
                return PaymentDetails?.MethodTitle;
            }
        }

        /// <summary>
        /// shipping_methods is read into a plain string.
        /// </summary>
        [DataMember(Name = "shipping_methods")]
        public string TransportationMethod { get; set; }

        /// <summary>
        /// The explicit interface members expose the concrete Address properties as IAddress, while
        /// the data members keep the concrete type.
        /// </summary>
        IAddress IOrder.BillingAddress
        {
            get { return BillingAddress; }
        }

        [DataMember(Name = "billing_address")]
        public Address BillingAddress { get; set; }

        IAddress IOrder.DeliveryAddress
        {
            get { return DeliveryAddress; }
        }

        [DataMember(Name = "shipping_address")]
        public Address DeliveryAddress { get; set; }

        public bool InvoiceRequired
        {
            get
            {
                // An invoice is required whenever the billing address has a non-empty tax number;
                // no billing address means no invoice.
                return !string.IsNullOrEmpty(BillingAddress?.TaxIdentificationNumber);
            }
        }

        [DataMember(Name = "line_items")]
        public OrderLineItem[] LineItems { get; set; }

        [DataMember(Name = "shipping_lines")]
        public ShippingLine[] ShippingLines { get; set; }

        [DataMember(Name = "tax_lines")]
        public TaxLine[] TaxLines { get; set; }

        [DataMember(Name = "currency")]
        public string Currency { get; set; }
    }
}
