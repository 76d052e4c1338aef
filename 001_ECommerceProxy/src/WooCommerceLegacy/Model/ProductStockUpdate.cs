/*
 * Builds the JSON body of a stock change by nesting stock_quantity under a "product" key.
 * UpdateProductStock sends this body in its PUT request.
 */
using System.Runtime.Serialization;
 
namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Model
{
    [DataContract]
    public class ProductStockUpdateWrapper
    {
        [DataMember(Name = "product")]
        public ProductStockUpdate Product { get; set; }
    }

    [DataContract]
    public class ProductStockUpdate
    {
        [DataMember(Name = "stock_quantity")]
        public decimal StockQuantity { get; set; }
    }
}
