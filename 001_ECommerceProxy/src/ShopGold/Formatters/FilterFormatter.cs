/*
 * Turns one Filter into query text by converting its Value to a string. FilterQueryFormatter calls
 * it once for each filter when it builds the search parameter.
 */
using WeldeRia.MK.ECommerce.Generic.Model;
using System;
using Formatter = WeldeRia.MK.ECommerce.Generic.Formatters.Formatter<WeldeRia.MK.ECommerce.Generic.Model.Filter>;

namespace WeldeRia.MK.ECommerce.ShopGold.Formatters
{

    /// <summary>
    /// Format filtra
    /// </summary>
    public class FilterFormatter : Formatter
    {
        /// <summary>
        /// Formatuje wartość filtra
        /// </summary>
        public override string ToQuery(Filter subject)
        {
            // Convert.ToString follows the current culture, so if Value is a number or a date, its
            // text depends on the culture settings.
            return Convert.ToString(subject.Value);
        }

        public FilterFormatter(){}
    }
}
