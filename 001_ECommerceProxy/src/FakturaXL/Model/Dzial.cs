/*
 * Company department with text id and name, read from the repeated "dzial" elements of
 * ListaDzialowResponse.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace WeldeRia.MK.ECommerce.FakturaXL.Model
{
	[Serializable()]
	[System.Xml.Serialization.XmlRoot(ElementName="dzial", Namespace="")]
	public class Dzial
	{

		[XmlElement(ElementName="id", Namespace="")]
		public string Id { get; set; }

		[XmlElement(ElementName="nazwa", Namespace="")]
		public string Nazwa { get; set; }
	}
}
