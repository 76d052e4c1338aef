/*
 * Data contracts for an Apilo token pair with expiry times and for an error body. IsExpiring tells
 * whether the access token should be refreshed.
 */
using System;
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.Apilo.Model
{
    [DataContract]
    public class Token
    {
        [DataMember(Name = "accessToken")]
        public string AccessToken { get; set; }

        [DataMember(Name = "accessTokenExpireAt")]
        public DateTime AccessTokenExpireAt { get; set; }

        [DataMember(Name = "refreshToken")]
        public string RefreshToken { get; set; }

        [DataMember(Name = "refreshTokenExpireAt")]
        public DateTime RefreshTokenExpireAt { get; set; }

        /// <summary>
        /// Token wygasa w ciągu doby: trzeba go odświeżyć
        /// </summary>
        public bool IsExpiring()
        {
            // Compares against local time one day ahead. Example: expiry 20 hours away gives true,
            // expiry 30 hours away gives false, and an already expired token gives true.
            return AccessTokenExpireAt < DateTime.Now.AddDays(1);
        }
    }

    [DataContract]
    public class Error
    {
        /// <summary>
        /// Message and description as the server returns them.
        /// </summary>
        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }
    }
}
