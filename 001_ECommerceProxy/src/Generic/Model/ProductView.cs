/*
 * Selects which rows a product listing returns: products, variants or both.
 */
namespace WeldeRia.MK.ECommerce.Generic.Model
{
    public enum ProductView
    {
        ProductsOnly,
        ProductsAndVariants,
        VariantsOnly
    }
}
