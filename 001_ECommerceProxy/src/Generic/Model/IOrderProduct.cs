/*
 * One order line in platform-neutral form; Tax is text, while TaxValue is an amount.
 */
namespace WeldeRia.MK.ECommerce.Generic.Model
{
    public interface IOrderProduct
    {
        decimal Price { get; }
        decimal Discount { get; }
        decimal Quantity { get; }
        string Name { get; }
        string Code { get; }
        string Ean { get; }
        string Tax { get; }
        decimal TaxValue { get; }
        string Unit { get; }
    }
}
