/*
 * Data contracts for Apilo lookup maps: order statuses, payment forms and carrier accounts, each
 * an id with a name. Storage is a plain type. OrderDetailed resolves its paymentType and
 * carrierAccount ids against lists of these by Id.
 */
using System.Runtime.Serialization;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Apilo.Model
{
    [DataContract]
    public class OrderStatus : IOrderStatus
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "key")]
        public string Key { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
    }

    [DataContract]
    public class PaymentForm
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "key")]
        public string Key { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
    }

    [DataContract]
    public class CarrierAccount
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Not a data contract; its properties are set in code.
    /// </summary>
    public class Storage : IStorage
    {
        public string StorageId { get; set; }

        public string Name { get; set; }
    }
}
