/*
 * Same shape and member names as the ShopGold PageResponse, as a separate IPageResponse<T> type in
 * the Shoper namespace. Changing one leaves the other as it is.
 */
using WeldeRia.MK.ECommerce.Generic.Model;
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.Shoper
{
    [DataContract]
    public class PageResponse<T> : IPageResponse<T>
    {
        [DataMember(Name = "count")]
        public int Count { get; set; }

        [DataMember(Name = "pages")]
        public int Pages { get; set; }

        [DataMember(Name = "page")]
        public int Page { get; set; }

        /// <summary>
        /// If the list key is missing, deserialization leaves List null, so check it before use.
        /// </summary>
        [DataMember(Name = "list")]
        public T[] List { get; set; }
    }
}
