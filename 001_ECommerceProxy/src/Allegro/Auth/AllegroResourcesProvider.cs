/*
 * Reads Allegro REST resources. Get builds an authorized GET request and hands the response to the
 * shared deserialization helpers through AllegroExtensions. On HTTP 401 it runs the caller's
 * callback, so the caller can react to a rejected token, and the exception still reaches the
 * caller.
 */
using System;
using System.Net;
using WeldeRia.MK.ECommerce.Generic;

namespace WeldeRia.MK.ECommerce.Allegro.Auth
{
    public interface IAllegroResourcesProvider
    {
        T Get<T>(string url, string accessToken, Action onUnauthorized, string rawResponsePath);
    }

    /// <summary>
    /// Odczyt zasobów REST API Allegro z tokenem dostępu
    /// </summary>
    public class AllegroResourcesProvider : IAllegroResourcesProvider
    {
        /// <summary>
        /// Sent as the Accept header of every Get request.
        /// </summary>
        public const string MediaType = "application/vnd.allegro.public.v1+json";

        public T Get<T>(string url, string accessToken, Action onUnauthorized, string rawResponsePath)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Accept = MediaType;
            // Example: accessToken "abc" produces the header value "Bearer abc".
            request.Headers.Add("Authorization", "Bearer " + accessToken);
            try
            {
                using (var response = request.GetResponse())
                    return response.ReadAllegroObject<T>(rawResponsePath);
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized)
            {
                // The filter matches only 401 replies; other WebExceptions, including ones with no
                // response at all, pass through without the callback.
                onUnauthorized?.Invoke();
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }
    }

    public static class AllegroExtensions
    {
        /// <summary>
        /// rawResponsePath defaults to null and is passed on unchanged.
        /// </summary>
        public static T ReadAllegroObject<T>(this WebResponse response, string rawResponsePath = null)
        {
            return response.ReadObject<T>(rawResponsePath);
        }

        public static T GetAllegroResponse<T>(this WebRequest request)
        {
            return request.GetResponse<T>();
        }
    }
}
