/*
 * Read-only postal and contact data of an order or invoice party, in platform-neutral form.
 */
namespace WeldeRia.MK.ECommerce.Generic.Model
{
    public interface IAddress
    {
        string City { get; }
        string Company { get; }
        string Country { get; }
        string Name { get; }
        string TaxIdentificationNumber { get; }
        string Phone { get; }
        string Postcode { get; }
        string Street { get; }
    }
}
