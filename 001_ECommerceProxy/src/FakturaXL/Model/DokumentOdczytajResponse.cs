/*
 * Maps the FakturaXL invoice reply onto the IInvoice and IAddress contracts and supplies the XML
 * helpers that write and read these models. XmlSerializer fills the snake_case elements. The
 * XmlIgnore members only re-expose those values under interface names, so they add nothing to the
 * XML. TaxSummaryLines groups line items by VAT rate on every get and builds new objects each
 * time. The Extensions methods write XML without namespace declarations or an XML declaration. The
 * WebResponse reader, when a reply does not fit the requested type, re-reads it as Dokument so
 * SprawdzKod can raise an ECommerceException; otherwise the original error is rethrown.
 */
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace WeldeRia.MK.ECommerce.FakturaXL.Model
{
    /// <summary>
    /// The request uses the same "dokument" root name, so the caller picks the target type, not the
    /// XML.
    /// </summary>
    [XmlRoot(ElementName = "dokument", Namespace = "")]
	public class DokumentOdczytajResponse : Response, IInvoice
	{

		[XmlElement(ElementName = "typ_faktury", Namespace = "")]
		public string TypFaktury { get; set; }

		[XmlElement(ElementName = "numer_faktury", Namespace = "")]
		public string NumerFaktury { get; set; }

		[XmlElement(ElementName = "rodzaj_faktury_koszty", Namespace = "")]
		public string RodzajFakturyKoszty { get; set; }

		[XmlElement(ElementName = "data_wystawienia", Namespace = "")]
		public string DataWystawienia { get; set; }

		[XmlElement(ElementName = "data_sprzedazy", Namespace = "")]
		public string DataSprzedazy { get; set; }

		[XmlElement(ElementName = "termin_platnosci_data", Namespace = "")]
		public string TerminPlatnosciData { get; set; }

		[XmlElement(ElementName = "status", Namespace = "")]
		public string Status { get; set; }

		[XmlElement(ElementName = "unikatowy_kod", Namespace = "")]
		public string UnikatowyKod { get; set; }

		[XmlElement(ElementName = "data_oplacenia", Namespace = "")]
		public string DataOplacenia { get; set; }

		[XmlElement(ElementName = "kwota_oplacona", Namespace = "")]
		public string KwotaOplacona { get; set; }

		[XmlElement(ElementName = "uwagi", Namespace = "")]
		public string Uwagi { get; set; }

		[XmlElement(ElementName = "waluta", Namespace = "")]
		public string Waluta { get; set; }

		[XmlElement(ElementName = "kurs", Namespace = "")]
		public string Kurs { get; set; }

		[XmlElement(ElementName = "nr_tabeli_nbp", Namespace = "")]
		public string NrTabeliNbp { get; set; }

		[XmlElement(ElementName = "data_kursu", Namespace = "")]
		public string DataKursu { get; set; }

		[XmlElement(ElementName = "rodzaj_platnosci", Namespace = "")]
		public string RodzajPlatnosci { get; set; }

		[XmlElement(ElementName = "jezyk", Namespace = "")]
		public string Jezyk { get; set; }

		[XmlElement(ElementName = "szablon", Namespace = "")]
		public string Szablon { get; set; }

		[XmlElement(ElementName = "imie_nazwisko_wystawcy", Namespace = "")]
		public string ImieNazwiskoWystawcy { get; set; }

		[XmlElement(ElementName = "imie_nazwisko_odbiorcy", Namespace = "")]
		public string ImieNazwiskoOdbiorcy { get; set; }

		[XmlElement(ElementName = "nr_zamowienia", Namespace = "")]
		public string NrZamowienia { get; set; }

		[XmlElement(ElementName = "dodatkowe_uwagi", Namespace = "")]
		public string DodatkoweUwagi { get; set; }

		[XmlElement(ElementName = "notatka_prywatna", Namespace = "")]
		public string NotatkaPrywatna { get; set; }

		/// <summary>
		/// Decimal elements are read in XML number format with a dot separator; text such as
		/// "12,50" makes deserialization throw InvalidOperationException.
		/// </summary>
		[XmlElement(ElementName = "wartosc_netto", Namespace = "")]
		public decimal WartoscNetto { get; set; }

		[XmlElement(ElementName = "wartosc_vat", Namespace = "")]
		public decimal WartoscVat { get; set; }

		[XmlElement(ElementName = "wartosc_brutto", Namespace = "")]
		public decimal WartoscBrutto { get; set; }

		[XmlElement(ElementName = "obliczaj_wartosc_faktury_od", Namespace = "")]
		public string ObliczajWartoscFakturyOd { get; set; }

		[XmlElement(ElementName = "tresc_korygowana", Namespace = "")]
		public string TrescKorygowana { get; set; }

		[XmlElement(ElementName = "tresc_prawidlowa", Namespace = "")]
		public string TrescPrawidlowa { get; set; }

		[XmlElement(ElementName = "przyczyna_korekty", Namespace = "")]
		public string PrzyczynaKorekty { get; set; }

		[XmlElement(ElementName = "id_faktury_korygowanej", Namespace = "")]
		public string IdFakturyKorygowanej { get; set; }

		[XmlElement(ElementName = "numer_faktury_korygowanej", Namespace = "")]
		public string NumerFakturyKorygowanej { get; set; }

		[XmlElement(ElementName = "sprzedawca", Namespace = "")]
		public DokumentSprzedawca Sprzedawca { get; set; }

		[XmlElement(ElementName = "nabywca", Namespace = "")]
		public DokumentNabywca Nabywca { get; set; }

		/// <summary>
		/// XmlElement on an array gives no wrapper: each "faktura_pozycje" element under the root
		/// becomes one item, unlike Tagi, which sits inside a "tagi" wrapper.
		/// </summary>
		[XmlElement(ElementName = "faktura_pozycje", Namespace = "")]
		public FakturaPozycja[] FakturaPozycja { get; set; }

		[XmlArray(ElementName = "tagi", Namespace = "")]
		[XmlArrayItem(ElementName = "tag", Namespace = "")]
		public string[] Tagi { get; set; }

		/// <summary>
		/// Never filled from XML; it stays 0 until a caller sets it.
		/// </summary>
		[XmlIgnore()]
		public int InvoiceId { get; set; }

		[XmlIgnore()]
		public string Number { get { return NumerFaktury; } }

		[XmlIgnore()]
		public string Date { get { return DataWystawienia; } }

		[XmlIgnore()]
		public string SaleDate { get { return DataSprzedazy; } }

		[XmlIgnore()]
		public decimal Total { get { return WartoscBrutto; } }

		[XmlIgnore()]
		public string PaymentForm { get { return RodzajPlatnosci; } }

		[XmlIgnore()]
		public string PaymentDue { get { return TerminPlatnosciData; } }

		/// <summary>
		/// Only the buyer is exposed as the billing address; the seller block has no IAddress
		/// mapping.
		/// </summary>
		[XmlIgnore()]
		public IAddress BillingAddress { get { return Nabywca; } }

		[XmlIgnore()]
		public string Currency { get { return Waluta; } }

		[XmlIgnore()]
		public string ExchangeRate { get { return Kurs; } }

		[XmlIgnore()]
		public string ExchangeRateCurrencyTable { get { return NrTabeliNbp; } }

		[XmlIgnore()]
		public string ExchangeRateCurrencyTableDate { get { return DataKursu; } }

		/// <summary>
		/// A correction is recognised only by a non-empty corrected-invoice number;
		/// IdFakturyKorygowanej is not consulted.
		/// </summary>
		[XmlIgnore()]
		public bool IsCorrection { get { return !String.IsNullOrEmpty(NumerFakturyKorygowanej); } }

		[XmlElement(ElementName="ksef", Namespace="")]
		public Ksef KSeF { get; set; }

		/// <summary>
		/// Both KSeF getters return null when the "ksef" element was absent.
		/// </summary>
		[XmlIgnore()]
		public string GovernmentNumber { get { return KSeF != null ? KSeF.NumerKsef : null; } }

		[XmlIgnore()]
		public string GovernmentDate { get { return KSeF != null ? KSeF.DataNadaniaNumeru : null; } }

		/// <summary>
		/// Sums the item lines per VAT rate, recomputed from FakturaPozycja on every read.
		/// </summary>
		[XmlIgnore()]
		public IInvoiceTaxSummaryLine[] TaxSummaryLines
		{
			get
			{
				List<InvoiceTaxSummaryLine> ret = new List<InvoiceTaxSummaryLine>();

				foreach (FakturaPozycja item in FakturaPozycja)
				{
					decimal rate;

					decimal net = item.WartoscNetto;
					// Tax is derived as gross minus net per line rather than read from a field.
					// Example: net 100.00, gross 123.00 gives tax 23.00.
					decimal tax = item.WartoscBrutto - item.WartoscNetto;

					bool result = false;
					// "zw" is matched exactly and case-sensitively, and gets the rate -1, so it
					// groups apart from every non-negative parsed rate.
					if (item.Vat == "zw")
					{
						rate = -1;
						result = true;
					}
					else
						result = Decimal.TryParse(item.Vat, out rate);

					if (result)
					{
						// Lines with equal rates merge into the first entry. Example: at rate 23,
						// net 100/gross 123 and net 50/gross 61.5 become one entry with net 150
						// and tax 34.5.
						InvoiceTaxSummaryLine exist = ret.FirstOrDefault(o => o.Rate == rate);

						if (exist == null)
							ret.Add(new InvoiceTaxSummaryLine
							{
								Net = net,
								Tax = tax,
								Rate = rate
							});
						else
						{
							exist.Net += net;
							exist.Tax += tax;
						}
					}
				}

				// Entries keep the order in which each rate first appears among the items.
				return ret.ToArray();
			}
		}
    }

	/// <summary>
	/// IInvoiceTaxSummaryLine
	/// </summary>
    public class InvoiceTaxSummaryLine : IInvoiceTaxSummaryLine
	{
		/// <summary>
		/// Net
		/// </summary>
		public decimal Net { get; set; }

		/// <summary>
		/// Tax
		/// </summary>
		public decimal Tax { get; set; }
		/// <summary>
		/// Gross
		/// </summary>
		public decimal Gross { get { return Net + Tax; } }

		/// <summary>
		/// Rate
		/// </summary>
		public decimal Rate { get; set; }
	}

	/// <summary>
	/// Seller block; read from XML only and not mapped to any interface.
	/// </summary>
	public class DokumentSprzedawca
	{

		[XmlElement(ElementName = "nazwa", Namespace = "")]
		public string Nazwa { get; set; }

		[XmlElement(ElementName = "nip", Namespace = "")]
		public string Nip { get; set; }

		[XmlElement(ElementName = "ulica_i_numer", Namespace = "")]
		public string UlicaINumer { get; set; }

		[XmlElement(ElementName = "kod_pocztowy", Namespace = "")]
		public string KodPocztowy { get; set; }

		[XmlElement(ElementName = "miejscowosc", Namespace = "")]
		public string Miejscowosc { get; set; }

		[XmlElement(ElementName = "kraj_id", Namespace = "")]
		public string KrajId { get; set; }

		[XmlElement(ElementName = "email", Namespace = "")]
		public string Email { get; set; }

		[XmlElement(ElementName = "telefon", Namespace = "")]
		public string Telefon { get; set; }

		[XmlElement(ElementName = "fax", Namespace = "")]
		public string Fax { get; set; }

		[XmlElement(ElementName = "www", Namespace = "")]
		public string Www { get; set; }

		[XmlElement(ElementName = "nr_konta_bankowego", Namespace = "")]
		public string NrKontaBankowego { get; set; }
	}

	/// <summary>
	/// Buyer block; the getters below expose it through IAddress.
	/// </summary>
	public class DokumentNabywca : IAddress
	{
		[XmlElement(ElementName = "firma_lub_osoba_prywatna", Namespace = "")]
		public string FirmaLubOsobaPrywatna { get; set; }

		[XmlElement(ElementName = "nazwa", Namespace = "")]
		public string Nazwa { get; set; }

		[XmlElement(ElementName = "imie", Namespace = "")]
		public string Imie { get; set; }

		[XmlElement(ElementName = "nazwisko", Namespace = "")]
		public string Nazwisko { get; set; }

		[XmlElement(ElementName = "nip", Namespace = "")]
		public string Nip { get; set; }

		[XmlElement(ElementName = "ulica_i_numer", Namespace = "")]
		public string UlicaINumer { get; set; }

		[XmlElement(ElementName = "kod_pocztowy", Namespace = "")]
		public string KodPocztowy { get; set; }

		[XmlElement(ElementName = "miejscowosc", Namespace = "")]
		public string Miejscowosc { get; set; }

		[XmlElement(ElementName = "kraj_id", Namespace = "")]
		public string KrajId { get; set; }

		[XmlElement(ElementName = "email", Namespace = "")]
		public string Email { get; set; }

		[XmlElement(ElementName = "telefon", Namespace = "")]
		public string Telefon { get; set; }

		[XmlElement(ElementName = "fax", Namespace = "")]
		public string Fax { get; set; }

		[XmlElement(ElementName = "www", Namespace = "")]
		public string Www { get; set; }

		[XmlElement(ElementName = "nr_konta_bankowego", Namespace = "")]
		public string NrKontaBankowego { get; set; }

		[XmlElement(ElementName = "klient_id", Namespace = "")]
		public string KlientId { get; set; }

		public string City { get { return Miejscowosc; } }

		public string Company { get { return Nazwa; } }

		public string Country { get { return KrajId; } }

		/// <summary>
		/// Surname comes first, then a space, then the first name. Nazwisko "B" and Imie "A" give
		/// "B A". With both empty the result is a single space.
		/// </summary>
		public string Name { get { return Nazwisko + " " + Imie; } }

		public string TaxIdentificationNumber { get { return Nip; } }

		public string Phone { get { return Telefon; } }

		public string Postcode { get { return KodPocztowy; } }

		public string Street { get { return UlicaINumer; } }
	}

	/// <summary>
	/// One invoice item line, read from a "faktura_pozycje" element.
	/// </summary>
	public class FakturaPozycja
	{

		[XmlElement(ElementName = "nazwa", Namespace = "")]
		public string Nazwa { get; set; }

		[XmlElement(ElementName = "kod_produktu", Namespace = "")]
		public string KodProduktu { get; set; }

		[XmlElement("produkt_id", Namespace = "")]
		public string ProduktId { get; set; }

		[XmlElement(ElementName = "pkwiu", Namespace = "")]
		public string Pkwiu { get; set; }

		[XmlElement(ElementName = "symbol_gtu", Namespace = "")]
		public string SymbolGtu { get; set; }

		[XmlElement(ElementName = "rabat", Namespace = "")]
		public string Rabat { get; set; }

		[XmlElement(ElementName = "ilosc", Namespace = "")]
		public string Ilosc { get; set; }

		[XmlElement(ElementName = "jm", Namespace = "")]
		public string Jm { get; set; }

		[XmlElement(ElementName = "netto", Namespace = "")]
		public decimal Netto { get; set; }

		[XmlElement(ElementName = "brutto", Namespace = "")]
		public decimal Brutto { get; set; }

		/// <summary>
		/// Kept as text because it may be a number or "zw"; TaxSummaryLines interprets it.
		/// </summary>
		[XmlElement(ElementName = "vat", Namespace = "")]
		public string Vat { get; set; }

		[XmlElement(ElementName = "wartosc_netto", Namespace = "")]
		public decimal WartoscNetto { get; set; }

		[XmlElement(ElementName = "wartosc_brutto", Namespace = "")]
		public decimal WartoscBrutto { get; set; }

		[XmlElement(ElementName = "opis", Namespace = "")]
		public string Opis { get; set; }
	}

	/// <summary>
	/// KSeF status block; the invoice exposes NumerKsef and DataNadaniaNumeru as GovernmentNumber
	/// and GovernmentDate.
	/// </summary>
	[Serializable()]
	[XmlRoot(ElementName = "ksef", Namespace = "")]
	public class Ksef
	{
		[XmlElement(ElementName = "status", Namespace = "")]
		public string Status { get; set; }

		[XmlElement(ElementName = "numer_ksef", Namespace = "")]
		public string NumerKsef { get; set; }

		[XmlElement(ElementName = "data_nadania_numeru", Namespace = "")]
		public string DataNadaniaNumeru { get; set; }
	}

    public static class Extensions
	{
		/// <summary>
		/// Serializes by runtime type, so a derived object uses its own XmlRoot. It returns the
		/// text after any XML declaration.
		/// </summary>
		public static string WriteFakturaXLObject<T>(this T input)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
				// An empty prefix-namespace pair stops XmlSerializer from adding the default
				// xmlns:xsi and xmlns:xsd attributes.
				ns.Add("", "");

				var serializer = new XmlSerializer(input.GetType(), string.Empty);
				serializer.Serialize(stream, input, ns);

				// The serializer leaves the position at the end, so the stream is rewound before
				// reading it back.
				stream.Seek(0, SeekOrigin.Begin);
				using (StreamReader reader = new StreamReader(stream))
				{
					string xml = reader.ReadToEnd();
					// Cuts everything up to and including the first "?>". "<?xml
					// version=\"1.0\"?>\n<dokument/>" becomes "\n<dokument/>", because any text
					// after the declaration stays.
					if (!String.IsNullOrEmpty(xml) && xml.Contains("<?xml"))
						xml = xml.Remove(0, xml.IndexOf("?>", 0) + 2);
					return xml;
				}

			}
		}

		public static T ReadFakturaXLObject<T>(this string input)
		{
			// The string is encoded as UTF-8 bytes before parsing, whatever encoding the XML
			// declares.
			using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(input)))
				return stream.ReadFakturaXLObject<T>();
		}

		public static T ReadFakturaXLObject<T>(this System.IO.Stream stream)
		{
			// An empty default namespace matches the Namespace="" attributes. A root name that
			// does not fit T, or malformed XML, throws InvalidOperationException.
			var serializer = new XmlSerializer(typeof(T), string.Empty);
			return (T)serializer.Deserialize(stream);
		}

		public static T ReadFakturaXLObject<T>(this WebResponse response)
		{
			// An empty or null body gives default(T) without parsing, which is null for these
			// classes.
			string data = response.ReadString();

			if (String.IsNullOrEmpty(data))
				return default(T);

			T ret;
			try
			{
				ret = data.ReadFakturaXLObject<T>();
			}
			catch (InvalidOperationException)
			{//XML data is not object of type T
				try
				{
					Dokument document = data.ReadFakturaXLObject<Dokument>();

					document.SprawdzKod();
				}
				catch (ECommerceException)
				{
					// An ECommerceException from the check replaces the original parse error. Any
					// other failure of the check is swallowed.
					throw;
				}
				catch { }

				// Reached when the check does not throw an ECommerceException; the original
				// InvalidOperationException is rethrown with its stack intact.
				throw;
			}

			return ret;
		}
	}
}
