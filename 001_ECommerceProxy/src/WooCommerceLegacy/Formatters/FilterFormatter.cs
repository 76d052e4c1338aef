/*
 * Renders a single filter as query text by converting only its Value to a string with
 * Convert.ToString.
 */
using WeldeRia.MK.ECommerce.Generic.Formatters;
using WeldeRia.MK.ECommerce.Generic.Model;
using System;

namespace WeldeRia.MK.ECommerce.WooCommerceLegacy.Formatters
{
    public class FilterFormatter : Formatter<Filter>
    {
        public override string ToQuery(Filter subject)
        {
            return Convert.ToString(subject.Value);
        }
    }
}
