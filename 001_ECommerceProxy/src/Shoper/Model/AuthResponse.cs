/*
 * Token reply bound from JSON fields access_token, expires_in and token_type through DataMember
 * names.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.Shoper.Model
{
    [DataContract]
    public class AuthResponse
    {
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; }

        [DataMember(Name = "expires_in")]
        public int ExpiresIn { get; set; }

        [DataMember(Name = "token_type")]
        public string TokenType { get; set; }
    }
}
