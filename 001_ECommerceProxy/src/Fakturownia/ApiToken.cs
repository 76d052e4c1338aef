using WeldeRia.MK.ECommerce.Generic.Formatters;

namespace WeldeRia.MK.ECommerce.Fakturownia
{
    /// <summary>
    /// Kod API Fakturowni, dołączany do każdego zapytania
    /// </summary>
    public class ApiToken : IUrlFormattable
    {
        /// <summary>
        /// Value is stored as given; FakturowniaApi.Login passes the user login here.
        /// </summary>
        public ApiToken(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
