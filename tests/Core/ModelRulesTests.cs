/*
 * Checks rules held in model classes. For a WooCommerce line, the tax rate label and gross prices
 * are derived from net amounts and tax value. IdentifiersMap gives string ids small integers and
 * maps them back.
 */
using System;
using WeldeRia.MK.ECommerce.Allegro;
using WeldeRia.MK.ECommerce.WooCommerceLegacy.Model;
using Xunit;

namespace Backend.Tests.Core
{
    public class ModelRulesTests
    {
        /// <summary>
        /// The rate comes from TaxValue / TotalNet: 23/100 gives "23%", while 5/100 gives an empty
        /// label. Quantity 2 does not change the result.
        /// </summary>
        [Theory]
        [InlineData(100, 23, "23%")]
        [InlineData(100, 8, "8%")]
        [InlineData(100, 0, "0%")]
        [InlineData(100, 5, "")]
        public void WooCommerceLineItemTaxRateIsDerivedFromAmounts(decimal totalNet, decimal taxValue, string rate)
        {
            Assert.Equal(rate, new OrderLineItem { TotalNet = totalNet, TaxValue = taxValue, Quantity = 2 }.Tax);
        }

        [Fact]
        public void WooCommerceLineItemGrossPriceAddsTaxPerUnit()
        {
            // Price is PriceNet + TaxValue / Quantity = 50 + 23 / 2 = 61.5, and Total is TotalNet
            // + TaxValue = 100 + 23 = 123.
            var item = new OrderLineItem { PriceNet = 50m, Quantity = 2, TotalNet = 100m, TaxValue = 23m };
            Assert.Equal(61.5m, item.Price);
            Assert.Equal(123m, item.Total);
        }

        [Fact]
        public void IdentifiersMapNumbersIdsOnceAndMapsBack()
        {
            var map = new IdentifiersMap();
            // Numbers are handed out from 1 in order of first sight, and a repeated id gets its
            // old number. Asking for an unknown number throws a plain Exception.
            Assert.Equal(1, map.Map("a-uuid"));
            Assert.Equal(2, map.Map("b-uuid"));
            Assert.Equal(1, map.Map("a-uuid"));
            Assert.Equal("b-uuid", map.Map(2));
            Assert.Equal("Identifier not found", Assert.Throws<Exception>(() => map.Map(3)).Message);
        }
    }
}
