using WeldeRia.MK.ECommerce.Generic.Formatters;

namespace WeldeRia.MK.ECommerce.Generic
{
    /// <summary>
    /// Połączenie z platformą: adres, instancja, formatery zapytań i logowanie
    /// </summary>
    public interface IApi
    {
        string Url { get; set; }

        int Instance { get; set; }

        bool Diagnostics { get; set; }

        FormattersCollection Formatters { get; }

        bool Login(string userLogin, string password);

        bool Logout();

        bool Forget();
    }
}
