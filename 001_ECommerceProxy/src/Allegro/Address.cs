/*
 * Mutable address record implementing IAddress, filled by AllegroApi's mapping methods from
 * checkout-form buyer, invoice, delivery and pickup-point data.
 */
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Allegro
{
    public class Address : IAddress
    {
        public string City { get; set; }
        public string Company { get; set; }
        public string Country { get; set; }
        public string Name { get; set; }
        public string TaxIdentificationNumber { get; set; }
        public string Phone { get; set; }
        public string Postcode { get; set; }
        public string Street { get; set; }
    }
}
