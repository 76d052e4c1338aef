/*
 * Fixed list of the four status filters that the order list accepts, each with a numeric id, a
 * Polish display name and the code sent as the status parameter. Repository builds a new list of
 * new objects on every read, so changing one item's settable properties does not carry over to
 * later reads.
 */
using System.Collections.Generic;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Shopify
{
    /// <summary>
    /// Statusy zamówień Shopify (parametr status listy zamówień)
    /// </summary>
    public class OrderStatus : IOrderStatus
    {
        internal OrderStatus(int id, string name, string code)
        {
            Id = id;
            Name = name;
            Code = code;
        }

        public static IEnumerable<OrderStatus> Repository => new List<OrderStatus>
        {
            new OrderStatus(0, "Dowolne", "any"),
            new OrderStatus(1, "Otwarte", "open"),
            new OrderStatus(2, "Zamknięte", "closed"),
            new OrderStatus(3, "Anulowane", "cancelled")
        };

        public int Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }
    }
}
