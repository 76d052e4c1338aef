/*
 * Maps one Allegro checkout form (an order) onto data contracts, together with its nested buyer,
 * payment, fulfillment, delivery, invoice, line item and summary objects. CheckoutFormList wraps a
 * page of these forms. Amounts travel as Price pairs of a decimal amount and a currency code. A
 * few unserialized Name properties join first and last names for display.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.Allegro.Model
{
    /// <summary>
    /// Formularz zamówienia (checkout form) REST API Allegro
    /// </summary>
    [DataContract]
    public class CheckoutForm
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Free text from the buyer; null when the key is absent.
        /// </summary>
        [DataMember(Name = "messageToSeller")]
        public string MessageToSeller { get; set; }

        [DataMember(Name = "buyer")]
        public CheckoutFormBuyerReference Buyer { get; set; }

        [DataMember(Name = "payment")]
        public CheckoutFormPaymentReference Payment { get; set; }

        /// <summary>
        /// Fulfillment.Status holds the same codes that Allegro.OrderStatus.Repository lists, such
        /// as NEW or SENT.
        /// </summary>
        [DataMember(Name = "fulfillment")]
        public CheckoutFormFulfillment Fulfillment { get; set; }

        [DataMember(Name = "delivery")]
        public CheckoutFormDeliveryReference Delivery { get; set; }

        [DataMember(Name = "invoice")]
        public CheckoutFormInvoiceReference Invoice { get; set; }

        /// <summary>
        /// The initializer gives an empty list to objects built in code, so loops over LineItems
        /// need no null check in that case.
        /// </summary>
        [DataMember(Name = "lineItems")]
        public List<CheckoutFormLineItem> LineItems { get; set; } = new List<CheckoutFormLineItem>();

        [DataMember(Name = "summary")]
        public CheckoutFormSummary Summary { get; set; }

        /// <summary>
        /// Nullable, so a missing updatedAt stays null instead of becoming DateTime.MinValue.
        /// </summary>
        [DataMember(Name = "updatedAt")]
        public DateTime? UpdatedAt { get; set; }
    }

    [DataContract]
    public class CheckoutFormList
    {
        /// <summary>
        /// One page of checkout forms, in the order the server returned them.
        /// </summary>
        [DataMember(Name = "checkoutForms")]
        public List<CheckoutForm> CheckoutForms { get; set; } = new List<CheckoutForm>();

        /// <summary>
        /// Both counts are nullable, so a reply lacking either key leaves null rather than 0.
        /// </summary>
        [DataMember(Name = "count")]
        public int? Count { get; set; }

        [DataMember(Name = "totalCount")]
        public int? TotalCount { get; set; }
    }

    [DataContract]
    public class Price
    {
        /// <summary>
        /// Decimal keeps amounts such as 19.99 exact, with no binary floating-point rounding.
        /// </summary>
        [DataMember(Name = "amount")]
        public decimal Amount { get; set; }

        /// <summary>
        /// Currency code as sent, for example PLN.
        /// </summary>
        [DataMember(Name = "currency")]
        public string Currency { get; set; }
    }

    [DataContract]
    public class CheckoutFormBuyerReference
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "login")]
        public string Login { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "firstName")]
        public string FirstName { get; set; }

        [DataMember(Name = "lastName")]
        public string LastName { get; set; }

        /// <summary>
        /// Not a data member, so it is never serialized. Trim removes the space when a part is
        /// missing: FirstName "A" with LastName null gives "A ", trimmed to "A", and both null give
        /// "".
        /// </summary>
        public string Name => (FirstName + " " + LastName).Trim();

        [DataMember(Name = "companyName")]
        public string CompanyName { get; set; }

        /// <summary>
        /// The buyer's own address; the delivery and invoice addresses are separate objects below.
        /// </summary>
        [DataMember(Name = "address")]
        public CheckoutFormBuyerAddress Address { get; set; }
    }

    [DataContract]
    public class CheckoutFormBuyerAddress
    {
        [DataMember(Name = "street")]
        public string Street { get; set; }

        [DataMember(Name = "city")]
        public string City { get; set; }

        /// <summary>
        /// The buyer address uses the JSON key postCode, while the delivery address maps zipCode
        /// onto a property also named PostCode.
        /// </summary>
        [DataMember(Name = "postCode")]
        public string PostCode { get; set; }

        [DataMember(Name = "countryCode")]
        public string CountryCode { get; set; }
    }

    [DataContract]
    public class CheckoutFormPaymentReference
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "provider")]
        public string Provider { get; set; }

        [DataMember(Name = "finishedAt")]
        public DateTime? FinishedAt { get; set; }

        /// <summary>
        /// Kept apart from Summary.TotalToPay; both are Price objects and may carry different
        /// amounts.
        /// </summary>
        [DataMember(Name = "paidAmount")]
        public Price PaidAmount { get; set; }
    }

    [DataContract]
    public class CheckoutFormFulfillment
    {
        [DataMember(Name = "status")]
        public string Status { get; set; }
    }

    [DataContract]
    public class CheckoutFormDeliveryReference
    {
        [DataMember(Name = "address")]
        public CheckoutFormDeliveryAddress Address { get; set; }

        [DataMember(Name = "method")]
        public CheckoutFormDeliveryMethod Method { get; set; }

        /// <summary>
        /// Null when the reply has no pickupPoint key. Its address has its own type, with ZipCode
        /// instead of PostCode.
        /// </summary>
        [DataMember(Name = "pickupPoint")]
        public CheckoutFormDeliveryPickupPoint PickupPoint { get; set; }

        /// <summary>
        /// Delivery cost as a Price, separate from the line item prices.
        /// </summary>
        [DataMember(Name = "cost")]
        public Price Cost { get; set; }

        /// <summary>
        /// Guaranteed From and To stay raw strings; nothing here parses them into dates.
        /// </summary>
        [DataMember(Name = "time")]
        public CheckoutFormDeliveryTime Time { get; set; }
    }

    [DataContract]
    public class CheckoutFormDeliveryAddress
    {
        [DataMember(Name = "firstName")]
        public string FirstName { get; set; }

        [DataMember(Name = "lastName")]
        public string LastName { get; set; }

        /// <summary>
        /// The same trimmed join as the buyer's Name, so missing parts leave no stray spaces.
        /// </summary>
        public string Name => (FirstName + " " + LastName).Trim();

        [DataMember(Name = "companyName")]
        public string CompanyName { get; set; }

        [DataMember(Name = "street")]
        public string Street { get; set; }

        [DataMember(Name = "city")]
        public string City { get; set; }

        /// <summary>
        /// JSON key zipCode, exposed as PostCode to match the buyer address property name.
        /// </summary>
        [DataMember(Name = "zipCode")]
        public string PostCode { get; set; }

        [DataMember(Name = "countryCode")]
        public string CountryCode { get; set; }

        [DataMember(Name = "phoneNumber")]
        public string PhoneNumber { get; set; }
    }

    [DataContract]
    public class CheckoutFormDeliveryMethod
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
    }

    [DataContract]
    public class CheckoutFormDeliveryPickupPoint
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "address")]
        public CheckoutFormDeliveryPickupPointAddress Address { get; set; }
    }

    [DataContract]
    public class CheckoutFormDeliveryPickupPointAddress
    {
        [DataMember(Name = "street")]
        public string Street { get; set; }

        [DataMember(Name = "zipCode")]
        public string ZipCode { get; set; }

        [DataMember(Name = "city")]
        public string City { get; set; }
    }

    [DataContract]
    public class CheckoutFormDeliveryTime
    {
        [DataMember(Name = "guaranteed")]
        public CheckoutFormDeliveryTimeGuaranteed Guaranteed { get; set; }
    }

    [DataContract]
    public class CheckoutFormDeliveryTimeGuaranteed
    {
        [DataMember(Name = "from")]
        public string From { get; set; }

        [DataMember(Name = "to")]
        public string To { get; set; }
    }

    [DataContract]
    public class CheckoutFormInvoiceReference
    {
        /// <summary>
        /// A plain bool, so a missing key reads as false.
        /// </summary>
        [DataMember(Name = "required")]
        public bool Required { get; set; }

        [DataMember(Name = "address")]
        public CheckoutFormInvoiceAddress Address { get; set; }
    }

    [DataContract]
    public class CheckoutFormInvoiceAddress
    {
        [DataMember(Name = "street")]
        public string Street { get; set; }

        [DataMember(Name = "city")]
        public string City { get; set; }

        [DataMember(Name = "zipCode")]
        public string ZipCode { get; set; }

        [DataMember(Name = "countryCode")]
        public string CountryCode { get; set; }

        /// <summary>
        /// Company and NaturalPerson are separate nested objects, and either may be null, so code
        /// reading the invoice address has to check which one is set.
        /// </summary>
        [DataMember(Name = "company")]
        public CheckoutFormInvoiceAddressCompany Company { get; set; }

        [DataMember(Name = "naturalPerson")]
        public CheckoutFormInvoiceAddressNaturalPerson NaturalPerson { get; set; }
    }

    [DataContract]
    public class CheckoutFormInvoiceAddressCompany
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "taxId")]
        public string TaxId { get; set; }
    }

    [DataContract]
    public class CheckoutFormInvoiceAddressNaturalPerson
    {
        [DataMember(Name = "firstName")]
        public string FirstName { get; set; }

        [DataMember(Name = "lastName")]
        public string LastName { get; set; }

        /// <summary>
        /// Trimmed join, as in the buyer and delivery Name properties.
        /// </summary>
        public string Name => (FirstName + " " + LastName).Trim();
    }

    [DataContract]
    public class CheckoutFormLineItem
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Offer.External.Id is a separate identifier from Offer.Id.
        /// </summary>
        [DataMember(Name = "offer")]
        public OfferReference Offer { get; set; }

        [DataMember(Name = "quantity")]
        public int Quantity { get; set; }

        [DataMember(Name = "price")]
        public Price Price { get; set; }

        /// <summary>
        /// The initializer gives an empty list when the object is built in code.
        /// </summary>
        [DataMember(Name = "selectedAdditionalServices")]
        public List<CheckoutFormAdditionalService> SelectedAdditionalServices { get; set; } = new List<CheckoutFormAdditionalService>();

        /// <summary>
        /// Not nullable, unlike UpdatedAt and FinishedAt.
        /// </summary>
        [DataMember(Name = "boughtAt")]
        public DateTime BoughtAt { get; set; }
    }

    [DataContract]
    public class OfferReference
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "external")]
        public ExternalId External { get; set; }
    }

    [DataContract]
    public class ExternalId
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }
    }

    [DataContract]
    public class CheckoutFormAdditionalService
    {
        [DataMember(Name = "definitionId")]
        public string DefinitionId { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "price")]
        public Price Price { get; set; }

        /// <summary>
        /// Nullable, so a service without a quantity key stays null rather than 0.
        /// </summary>
        [DataMember(Name = "quantity")]
        public int? Quantity { get; set; }
    }

    [DataContract]
    public class CheckoutFormSummary
    {
        /// <summary>
        /// The order total as a Price, separate from the paid amount in Payment.
        /// </summary>
        [DataMember(Name = "totalToPay")]
        public Price TotalToPay { get; set; }
    }
}
