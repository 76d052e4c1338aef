/*
 * One row of a document list, read from a "dokument" element. It holds summary fields such as
 * number, type, recipient, dates, amounts, currency and payment status. Unlike
 * DokumentOdczytajResponse, it carries no items, buyer or seller.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace WeldeRia.MK.ECommerce.FakturaXL.Model
{
	[Serializable()]
	[System.Xml.Serialization.XmlRoot(ElementName="dokument", Namespace="")]
	public class ListaDokumentowItem
	{

		/// <summary>
		/// Only the id is typed as int; non-numeric text in "id" makes deserialization throw
		/// InvalidOperationException.
		/// </summary>
		[XmlElement(ElementName="id", Namespace="")]
		public int Id { get; set; }

		[XmlElement(ElementName="numer_faktury", Namespace="")]
		public string NumerFaktury { get; set; }

		[XmlElement(ElementName="typ_faktury", Namespace="")]
		public string TypFaktury { get; set; }

		[XmlElement(ElementName="typ_faktury_str", Namespace="")]
		public string TypFakturyStr { get; set; }

		[XmlElement(ElementName="id_dzialy_firmy", Namespace="")]
		public string IdDzialyFirmy { get; set; }

		[XmlElement(ElementName="rodzaj_faktury_koszty", Namespace="")]
		public string RodzajFakturyKoszty { get; set; }

		[XmlElement(ElementName="nazwa_skrocona_odbiorcy", Namespace="")]
		public string NazwaSkroconaOdbiorcy { get; set; }

		[XmlElement(ElementName="klient_id", Namespace="")]
		public string KlientId { get; set; }

		[XmlElement(ElementName="data_wystawienia", Namespace="")]
		public string DataWystawienia { get; set; }

		[XmlElement(ElementName="data_sprzedazy", Namespace="")]
		public string DataSprzedazy { get; set; }

		[XmlElement(ElementName="data_wplywu", Namespace="")]
		public string DataWplywu { get; set; }

		/// <summary>
		/// Amounts and rate stay as raw text here, so any number format is accepted and callers
		/// must parse it themselves.
		/// </summary>
		[XmlElement(ElementName="wartosc_netto", Namespace="")]
		public string WartoscNetto { get; set; }

		[XmlElement(ElementName="wartosc_vat", Namespace="")]
		public string WartoscVat { get; set; }

		[XmlElement(ElementName="wartosc_brutto", Namespace="")]
		public string WartoscBrutto { get; set; }

		[XmlElement(ElementName="waluta_str", Namespace="")]
		public string WalutaStr { get; set; }

		[XmlElement(ElementName="kurs", Namespace="")]
		public string Kurs { get; set; }

		[XmlElement(ElementName="status", Namespace="")]
		public string Status { get; set; }

		[XmlElement(ElementName="data_oplacenia", Namespace="")]
		public string DataOplacenia { get; set; }

		[XmlElement(ElementName="kwota_oplacona", Namespace="")]
		public string KwotaOplacona { get; set; }
	}
}
