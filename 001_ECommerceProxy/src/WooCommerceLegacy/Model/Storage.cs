/*
 * Plain IStorage holder with an id and a name, with no JSON binding.
 */
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    public class Storage : IStorage
    {
        public string StorageId { get; set; }
        public string Name { get; set; }
    }
}
