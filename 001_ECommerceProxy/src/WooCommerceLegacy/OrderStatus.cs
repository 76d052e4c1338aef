/*
 * Defines the fixed set of order statuses that GetOrderStatuses serves without asking the store.
 * Each status pairs the numeric Id that callers pass with the Code that GetOrders sends as the
 * store's status query parameter.
 */
using System.Collections.Generic;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy
{
    public class OrderStatus : IOrderStatus
    {
        /// <summary>
        /// The constructor is internal, so code outside this assembly gets statuses only through
        /// Repository.
        /// </summary>
        internal OrderStatus(int id, string name, string code)
        {
            Id = id;
            Name = name;
            Code = code;
        }

        /// <summary>
        /// A new list is built on every read, so changes made to returned entries don't persist. Id
        /// 0, with code any, is treated by GetOrders as no status filter.
        /// </summary>
        public static IEnumerable<OrderStatus> Repository => new List<OrderStatus>
        {
            new OrderStatus(0, "Dowolne", "any"),
            new OrderStatus(1, "Oczekujące na płatność", "pending"),
            new OrderStatus(2, "W trakcie realizacji", "processing"),
            new OrderStatus(3, "Wstrzymane (oczekujące na płatność)", "on-hold"),
            new OrderStatus(4, "Zrealizowane", "completed"),
            new OrderStatus(5, "Anulowane", "cancelled"),
            new OrderStatus(6, "Zwrócone", "refunded"),
            new OrderStatus(7, "Nieudane", "failed"),
            new OrderStatus(8, "Skasowane", "trash")
        };

        public int Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }
    }
}
