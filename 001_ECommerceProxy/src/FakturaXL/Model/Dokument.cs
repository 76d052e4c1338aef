/*
 * Bare "dokument" reply used as a fallback parse in ReadFakturaXLObject.
 */
namespace WeldeRia.MK.ECommerce.FakturaXL.Model
{
    [System.Xml.Serialization.XmlRoot(ElementName = "dokument", Namespace = "")]
	public class Dokument : Response
	{

	}
}
