/*
 * One page of results: count, page number, page count and the items.
 */
namespace WeldeRia.MK.ECommerce.Generic.Model
{
    public interface IPageResponse<T>
    {
        int Count { get; set; }

        int Page { get; set; }

        int Pages { get; set; }

        T[] List { get; set; }
    }
}
