/*
 * Data contract for one tax line of an order, giving the line id, the tax rate id, a code, a
 * title, the total amount and whether the tax is compound.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    [DataContract]
    public class TaxLine
    {
        [DataMember(Name = "id")]
        public long Id { get; set; }

        [DataMember(Name = "rate_id")]
        public long RateId { get; set; }

        [DataMember(Name = "code")]
        public string Code { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }
        
        [DataMember(Name = "total")]
        public decimal Total { get; set; }

        [DataMember(Name = "compound")]
        public bool Compound { get; set; }
    }
}
