/*
 * A storage as the platform lists it: its id and its name.
 */
namespace WeldeRia.MK.ECommerce.Generic.Model
{
    public interface IStorage
    {
        string StorageId { get; }
        string Name { get; }
    }
}
