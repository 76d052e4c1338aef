namespace WeldeRia.MK.ECommerce.Generic.Formatters
{
    /// <summary>
    /// Część zapytania, którą formater API zamienia na tekst adresu
    /// </summary>
    public interface IUrlFormattable
    {
    }
}
