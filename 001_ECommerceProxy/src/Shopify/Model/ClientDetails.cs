/*
 * Holds a client's browser details as a data contract whose members use snake-case names such as
 * accept_language and browser_ip. Height and width are nullable ints, so a missing or null value
 * stays null instead of zero.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.Shopify.Model
{
    [DataContract]
    public class ClientDetails
    {
        [DataMember(Name = "accept_language")]
        public string AcceptLanguage { get; set; }
        
        [DataMember(Name = "browser_height")]
        public int? BrowserHeight { get; set; }

        [DataMember(Name = "browser_ip")]
        public string BrowserIp { get; set; }

        [DataMember(Name = "browser_width")]
        public int? BrowserWidth { get; set; }

        [DataMember(Name = "session_hash")]
        public string SessionHash { get; set; }

        [DataMember(Name = "user_agent")]
        public string UserAgent { get; set; }
    }
}
