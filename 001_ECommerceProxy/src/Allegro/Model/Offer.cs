/*
 * Data contracts for Allegro product offers and category parameters. ProductOffer also derives two
 * values: an EAN found among the parameters of the offer's products, and the Polish VAT rate
 * formatted as a percentage.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

namespace WeldeRia.MK.ECommerce.Allegro.Model
{
    /// <summary>
    /// Oferta (sale/product-offers): EAN z parametrów produktu i stawka VAT z ustawień podatkowych
    /// </summary>
    [DataContract]
    public class ProductOffer
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// The initializer gives an empty set to objects built in code, so Ean then yields null
        /// instead of throwing.
        /// </summary>
        [DataMember(Name = "productSet")]
        public List<ProductSetItem> ProductSet { get; set; } = new List<ProductSetItem>();

        [DataMember(Name = "taxSettings")]
        public TaxSettings TaxSettings { get; set; }

        /// <summary>
        /// Walks the products in order, skips null ones, flattens their parameters and takes the
        /// first whose Name begins with "EAN" (case-sensitive). It returns that parameter's first
        /// value, or null when there is no such parameter or no values. Example: parameters
        /// "Color", then "EAN (GTIN)" with values ["123"], give "123".
        /// </summary>
        public string Ean => ProductSet.Select(o => o.Product).Where(o => o != null)
            .SelectMany(o => o.Parameters).FirstOrDefault(o => o.Name != null && o.Name.StartsWith("EAN"))?.Values?.FirstOrDefault();

        public string VatRate
        {
            get
            {
                // Only the entry with CountryCode "PL" is used; a null TaxSettings, null Rates or
                // no PL entry gives a null rate.
                var rate = TaxSettings?.Rates?.FirstOrDefault(o => o.CountryCode == "PL")?.Rate;
                decimal value;
                // TryParse fails for null and for non-numeric text, which is then returned
                // unchanged. The invariant culture means "." is the decimal separator.
                if (!decimal.TryParse(rate, NumberStyles.Number, CultureInfo.InvariantCulture, out value))
                    return rate;
                // Example: "23.00" gives "23%", "5.50" gives "5.5%", and "8" gives "8%".
                return value.ToString("0.##", CultureInfo.InvariantCulture) + "%";
            }
        }
    }

    [DataContract]
    public class ProductSetItem
    {
        [DataMember(Name = "product")]
        public OfferProduct Product { get; set; }
    }

    [DataContract]
    public class OfferProduct
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "parameters")]
        public List<Parameter> Parameters { get; set; } = new List<Parameter>();
    }

    [DataContract]
    public class Parameter
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// May hold several values; Ean takes only the first.
        /// </summary>
        [DataMember(Name = "values")]
        public string[] Values { get; set; }
    }

    [DataContract]
    public class TaxSettings
    {
        [DataMember(Name = "rates")]
        public List<TaxRate> Rates { get; set; } = new List<TaxRate>();
    }

    [DataContract]
    public class TaxRate
    {
        /// <summary>
        /// Kept as a string; VatRate parses it.
        /// </summary>
        [DataMember(Name = "rate")]
        public string Rate { get; set; }

        [DataMember(Name = "countryCode")]
        public string CountryCode { get; set; }
    }

    /// <summary>
    /// Parametry kategorii (sale/categories/{id}/parameters)
    /// </summary>
    [DataContract]
    public class ParametersList
    {
        [DataMember(Name = "parameters")]
        public List<CategoryParameter> Parameters { get; set; } = new List<CategoryParameter>();
    }

    [DataContract]
    public class CategoryParameter
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "required")]
        public bool Required { get; set; }
    }
}
