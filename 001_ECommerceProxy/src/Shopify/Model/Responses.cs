/*
 * Wrappers for Shopify's JSON answers, which put the payload under one named key: a single order,
 * product or variant, a list of them, or a count. Each class has one member whose DataMember name
 * is that key, so the data-contract serializer can unwrap the body into the typed model without a
 * custom converter; the single and list forms differ only in the key and in holding one item or a
 * List.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.Shopify.Model
{
    [DataContract]
    public class OrderResponse
    {
        [DataMember(Name = "order")]
        public Order Order { get; set; }
    }

    [DataContract]
    public class OrdersResponse
    {
        [DataMember(Name = "orders")]
        public List<Order> Orders { get; set; }
    }

    [DataContract]
    public class ProductResponse
    {
        [DataMember(Name = "product")]
        public Product Product { get; set; }
    }

    [DataContract]
    public class ProductsResponse
    {
        [DataMember(Name = "products")]
        public List<Product> Products { get; set; }
    }

    [DataContract]
    public class VariantResponse
    {
        [DataMember(Name = "variant")]
        public Variant Variant { get; set; }
    }

    [DataContract]
    public class VariantsResponse
    {
        [DataMember(Name = "variants")]
        public List<Variant> Variants { get; set; }
    }

    [DataContract]
    public class CountResponse
    {
        [DataMember(Name = "count")]
        public int Count { get; set; }
    }
}
