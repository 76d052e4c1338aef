/*
 * Writes the API token as the api_token query parameter.
 */
using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;

namespace WeldeRia.MK.ECommerce.Fakturownia.Formatters
{
    public class ApiTokenFormatter : Formatter<ApiToken>
    {
        public override string ToQuery(ApiToken apiToken)
        {
            // The value is appended as is.
            return "api_token=" + apiToken.Value;
        }
    }
}
