/*
 * JSON models for the shop's lookup lists: statuses, payments, shippings, currencies, options and
 * option values, plus a plain Storage. Display names come from the pl_PL entry of each
 * translations map. A missing entry gives null for Status, Option and OptionValue names, but falls
 * back to the untranslated name for Payment and Shipping. The OrderBy attributes on the Payment
 * and Shipping ids let generic sort and filter fields map to API names.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Shoper.Model
{
    [DataContract]
    public class Status : IOrderStatus
    {
        [DataMember(Name = "status_id")]
        public int Id { get; set; }

        [DataMember(Name = "active")]
        public bool Active { get; set; }

        [DataMember(Name = "order")]
        public int Order { get; set; }

        [DataMember(Name = "translations")]
        public Dictionary<string, Translation> Translations { get; set; } = new Dictionary<string, Translation>();

        /// <summary>
        /// Only the pl_PL translation is read; no other locale is tried.
        /// </summary>
        public string Name => Translations.ContainsKey("pl_PL") ? Translations["pl_PL"].Name : null;
    }

    [DataContract]
    public class Payment
    {
        [DataMember(Name = "payment_id"), OrderBy("payment_id")]
        public int PaymentId { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "translations")]
        public Dictionary<string, Translation> Translations { get; set; } = new Dictionary<string, Translation>();

        /// <summary>
        /// Payment takes the translation's Title, whereas Shipping takes its Name.
        /// </summary>
        public string LocaleName => Translations.ContainsKey("pl_PL") ? Translations["pl_PL"].Title : Name;
    }

    [DataContract]
    public class Shipping
    {
        [DataMember(Name = "shipping_id"), OrderBy("shipping_id")]
        public int ShippingId { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "translations")]
        public Dictionary<string, Translation> Translations { get; set; } = new Dictionary<string, Translation>();

        public string LocaleName => Translations.ContainsKey("pl_PL") ? Translations["pl_PL"].Name : Name;
    }

    [DataContract]
    public class Currency
    {
        [DataMember(Name = "currency_id")]
        public int CurrencyId { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
    }

    [DataContract]
    public class Option
    {
        [DataMember(Name = "option_id")]
        public int OptionId { get; set; }

        [DataMember(Name = "translations")]
        public Dictionary<string, Translation> Translations { get; set; } = new Dictionary<string, Translation>();

        /// <summary>
        /// Like OptionValue, this yields null when pl_PL is absent, with no fallback.
        /// </summary>
        public string Name => Translations.ContainsKey("pl_PL") ? Translations["pl_PL"].Name : null;
    }

    [DataContract]
    public class OptionValue
    {
        [DataMember(Name = "ovalue_id")]
        public int OptionValueId { get; set; }

        [DataMember(Name = "translations")]
        public Dictionary<string, Translation> Translations { get; set; } = new Dictionary<string, Translation>();

        public string Name => Translations.ContainsKey("pl_PL") ? Translations["pl_PL"].Name : null;
    }

    /// <summary>
    /// Storage has no DataContract, so Newtonsoft would bind it by property name rather than by API
    /// field name.
    /// </summary>
    public class Storage : IStorage
    {
        public string StorageId { get; set; }

        public string Name { get; set; }
    }
}
