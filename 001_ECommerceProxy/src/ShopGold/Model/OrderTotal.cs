/*
 * Holds one order total row as read through DataContract member names: title, text, value, tax,
 * tax class, prefix, class and sort order. It implements no interface from the generic model.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.ShopGold.Model
{
    [DataContract]
    public class OrderTotal
    {
        [DataMember(Name = "orders_total_id")]
        public int Id { get; set; }
        [DataMember(Name = "orders_id")]
        public int OrderId { get; set; }
        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "text")]
        public string Text { get; set; }

        [DataMember(Name = "value")]
        public decimal Value { get; set; }

        /// <summary>
        /// Tax is an int here, while TaxClassId is kept as a string.
        /// </summary>
        [DataMember(Name = "tax")]
        public int Tax { get; set; }

        [DataMember(Name = "tax_class_id")]
        public string TaxClassId { get; set; }

        [DataMember(Name = "prefix")]
        public string Prefix { get; set; }

        [DataMember(Name = "class")]
        public string Class { get; set; }

        [DataMember(Name = "sort_order")]
        public int SortOrder { get; set; }
    }
}
