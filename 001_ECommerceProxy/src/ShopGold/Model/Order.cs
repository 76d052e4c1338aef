/*
 * Maps an order record from ShopGold onto the generic IOrder model, with DataMember attributes
 * tying each property to a snake_case key. Billing, delivery and shipping data are stored as flat
 * fields. Computed properties regroup them into new IAddress objects each time they are read. The
 * delivery address comes either from the shipping-module fields or from the delivery_* fields,
 * depending on whether shipping_info is filled. Whether an invoice is needed is derived from the
 * billing tax number.
 */
using WeldeRia.MK.ECommerce.Generic.Model;
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.ShopGold.Model
{
    [DataContract]
    public class Order : IOrder
    {
        /// <summary>
        /// OrderId is a string here, while OrderProduct maps the same orders_id key to an int.
        /// </summary>
        [DataMember(Name = "orders_id")]
        public string OrderId { get; set; }

        /// <summary>
        /// Both dates are kept as the raw strings they arrive as, and no parsing is done.
        /// </summary>
        [DataMember(Name = "date_purchased")]
        public string Date { get; set; }

        [DataMember(Name = "shipping_date")]
        public string DeliveryDate { get; set; }

        [DataMember(Name = "orders_status")]
        public int OrderStatusId { get; set; }

        [DataMember(Name = "customers_id")]
        public string UserId { get; set; }

        [DataMember(Name = "currency")]
        public string Currency { get; set; }

        [DataMember(Name = "customers_email_address")]
        public string Email { get; set; }

        /// <summary>
        /// Notes through ProductsCount have no DataMember attribute, so the DataContract serializer
        /// never fills them, and they keep their defaults unless set in code.
        /// </summary>
        public string Notes { get; set; }

        public decimal Total { get; set; }

        public decimal TotalPaid { get; set; }

        public decimal TotalShipping { get; set; }

        public int ProductsCount { get; set; }

        [DataMember(Name = "payment_method")]
        public string PaymentForm { get; set; }

        /// <summary>
        /// The transport method is the raw shipping_module value, with no further mapping.
        /// </summary>
        public string TransportationMethod { 
            get {
                    return ShippingModule;
                  }
        }

        /// <summary>
        /// A new Address is built on every read, so changes to the returned object are never
        /// written back to the Billing* fields.
        /// </summary>
        public IAddress BillingAddress
        {
            get
            {
                // Phone is always empty, and BillingPesel and BillingState are not carried over
                // into the address.
                return new Address()
                {
                    Company = BillingCompany,
                    Name = BillingName,
                    TaxIdentificationNumber = BillingNip,
                    Street = BillingStreetAddress,
                    City = BillingCity,
                    Postcode = BillingPostcode,
                    Country = BillingCountry,
                    Phone = ""
                };
            }
        }

        [DataMember(Name = "billing_name")]
        public string BillingName { get; set; }

        [DataMember(Name = "billing_company")]
        public string BillingCompany { get; set; }

        [DataMember(Name = "billing_nip")]
        public string BillingNip { get; set; }

        [DataMember(Name = "billing_pesel")]
        public string BillingPesel { get; set; }

        [DataMember(Name = "billing_street_address")]
        public string BillingStreetAddress { get; set; }

        [DataMember(Name = "billing_city")]
        public string BillingCity { get; set; }

        [DataMember(Name = "billing_postcode")]
        public string BillingPostcode { get; set; }

        [DataMember(Name = "billing_state")]
        public string BillingState { get; set; }

        [DataMember(Name = "billing_country")]
        public string BillingCountry { get; set; }

        public IAddress DeliveryAddress
        {
            get
            {
                // A non-empty ShippingInfo takes priority over all delivery_* fields. The module
                // becomes Company, the info becomes Name, the destination code goes into City, and
                // the other fields stay empty.
                if (!string.IsNullOrEmpty(ShippingInfo))
                {
                    return new Address()
                    {
                        Company = ShippingModule,
                        Name = ShippingInfo,
                        TaxIdentificationNumber = "",
                        Street = "",
                        City = ShippingDestinationcode,
                        Postcode = "",
                        Country = "",
                        Phone = "",
                    };
                }
                // Otherwise the delivery_* fields are copied one to one, including the telephone.
                // DeliveryPesel and DeliveryState are not carried over.
                return new Address()
                {
                    Company = DeliveryCompany,
                    Name = DeliveryName,
                    TaxIdentificationNumber = DeliveryNip,
                    Street = DeliveryStreetAddress,
                    City = DeliveryCity,
                    Postcode = DeliveryPostcode,
                    Country = DeliveryCountry,
                    Phone = DeliveryTelephone,
                };
            }
        }

        [DataMember(Name = "shipping_module")]
        public string ShippingModule { get; set; }

        [DataMember(Name = "shipping_info")]
        public string ShippingInfo { get; set; }

        [DataMember(Name = "shipping_destinationcode")]
        public string ShippingDestinationcode { get; set; }

        [DataMember(Name = "delivery_name")]
        public string DeliveryName { get; set; }

        [DataMember(Name = "delivery_company")]
        public string DeliveryCompany { get; set; }

        [DataMember(Name = "delivery_nip")]
        public string DeliveryNip { get; set; }

        [DataMember(Name = "delivery_pesel")]
        public string DeliveryPesel { get; set; }

        [DataMember(Name = "delivery_street_address")]
        public string DeliveryStreetAddress { get; set; }
        
        [DataMember(Name = "delivery_city")]
        public string DeliveryCity { get; set; }

        [DataMember(Name = "delivery_postcode")]
        public string DeliveryPostcode { get; set; }

        [DataMember(Name = "delivery_state")]
        public string DeliveryState { get; set; }

        [DataMember(Name = "delivery_country")]
        public string DeliveryCountry { get; set; }

        [DataMember(Name = "delivery_telephone")]
        public string DeliveryTelephone { get; set; }

        /// <summary>
        /// Depends only on the billing tax number. The company name and the other billing fields
        /// play no part.
        /// </summary>
        public bool InvoiceRequired {
            get
            {
                // Example: billing_nip "123" gives true, while a null or empty billing_nip gives
                // false. BillingAddress always builds a new object, so the ?. never meets null.
                return !string.IsNullOrEmpty(BillingAddress?.TaxIdentificationNumber);
            }
        }
    }
}
