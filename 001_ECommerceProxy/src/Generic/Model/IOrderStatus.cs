/*
 * An order status: its numeric id and its display name.
 */
namespace WeldeRia.MK.ECommerce.Generic.Model
{
    public interface IOrderStatus
    {
        int Id { get; }
        string Name { get; }
    }
}
