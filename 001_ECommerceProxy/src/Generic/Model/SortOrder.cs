/*
 * A sort field with its direction. Order is settable so MapToApiProperties can rename it in place
 * to the API field name.
 */
namespace WeldeRia.MK.ECommerce.Generic.Model
{
    public enum SortDirection
    {
        Ascending,
        Descending
    }

    public class SortOrder
    {
        public SortOrder(string order, SortDirection direction = SortDirection.Ascending)
        {
            Order = order;
            Direction = direction;
        }

        /// <summary>
        /// Nazwa pola, według którego sortować
        /// </summary>
        public string Order { get; set; }

        public SortDirection Direction { get; set; }

        /// <summary>
        /// Renders "field" for ascending and "field desc" for descending, so "date" and "date desc"
        /// are the two possible shapes.
        /// </summary>
        public override string ToString()
        {
            return Direction == SortDirection.Descending ? Order + " desc" : Order;
        }
    }
}
