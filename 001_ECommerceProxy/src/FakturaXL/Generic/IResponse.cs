/*
 * Response contract with one parameterless method, SprawdzKod, returning nothing.
 */
namespace WeldeRia.MK.ECommerce.FakturaXL.Generic
{
    public interface IResponse
    {
        void SprawdzKod();
    }
}
