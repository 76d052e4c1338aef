/*
 * Id and name pairs from BaseLinker. Storage is exposed as IStorage; Inventory has no generic
 * interface.
 */
using System.Runtime.Serialization;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.BaseLinker.Model
{
    [DataContract]
    public class Storage : IStorage
    {
        [DataMember(Name = "storage_id")]
        public string StorageId { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
    }

    [DataContract]
    public class Inventory
    {
        [DataMember(Name = "inventory_id")]
        public string InventoryId { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
