/*
 * Request contract exposing a settable API token string.
 */
namespace WeldeRia.MK.ECommerce.FakturaXL.Generic
{
    public interface IRequest
    {
        string ApiToken { get; set; }
    }
}
