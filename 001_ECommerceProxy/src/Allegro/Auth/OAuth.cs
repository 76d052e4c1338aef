/*
 * Data contracts for the JSON bodies of Allegro's OAuth token replies, the device-code (Device
 * Flow) challenge and OAuth error replies. They map snake_case keys onto C# properties.
 */
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.Allegro.Auth
{
    [DataContract]
    public class OAuthTokenResponse
    {
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; }

        [DataMember(Name = "token_type")]
        public string TokenType { get; set; }

        [DataMember(Name = "refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Token lifetime in seconds as the server sends it; a missing key leaves 0.
        /// </summary>
        [DataMember(Name = "expires_in")]
        public int ExpiresIn { get; set; }

        [DataMember(Name = "scope")]
        public string Scope { get; set; }
    }

    /// <summary>
    /// Odpowiedź na żądanie kodu urządzenia (Device Flow)
    /// </summary>
    [DataContract]
    public class OAuthChallengeResponse
    {
        /// <summary>
        /// DeviceCode is what the client presents when polling for the token; UserCode and the
        /// verification URIs are what the user sees in the browser.
        /// </summary>
        [DataMember(Name = "device_code")]
        public string DeviceCode { get; set; }

        [DataMember(Name = "user_code")]
        public string UserCode { get; set; }

        [DataMember(Name = "verification_uri")]
        public string VerificationUri { get; set; }

        [DataMember(Name = "verification_uri_complete")]
        public string VerificationUriComplete { get; set; }

        /// <summary>
        /// Lifetime of the device and user codes, in seconds.
        /// </summary>
        [DataMember(Name = "expires_in")]
        public int ExpiresIn { get; set; }

        /// <summary>
        /// Minimum wait in seconds between polls for the token; 0 when the key is absent.
        /// </summary>
        [DataMember(Name = "interval")]
        public int Interval { get; set; }
    }

    [DataContract]
    public class OAuthErrorReponse
    {
        /// <summary>
        /// Machine-readable code; during Device Flow polling, values such as authorization_pending
        /// or slow_down mean the client should keep waiting.
        /// </summary>
        [DataMember(Name = "error")]
        public string Error { get; set; }

        [DataMember(Name = "error_description")]
        public string ErrorDescription { get; set; }
    }
}
