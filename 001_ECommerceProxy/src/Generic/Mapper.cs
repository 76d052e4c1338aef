using System.Configuration;

namespace WeldeRia.MK.ECommerce.Generic
{
    /// <summary>
    /// Ustawienia programu gospodarza (appSettings jego pliku .config)
    /// </summary>
    public class Mapper
    {
        public static Mapper Instance { get; } = new Mapper();

        public string GetProperty(string name)
        {
            return ConfigurationManager.AppSettings[name];
        }
    }
}
