/*
 * Plain IStorage with an id and a name; ShopifyApi.GetStorages returns an empty array of it.
 */
using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Shopify
{
    public class Storage : IStorage
    {
        public string StorageId { get; set; }

        public string Name { get; set; }
    }
}
