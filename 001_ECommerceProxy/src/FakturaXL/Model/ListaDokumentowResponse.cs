/*
 * Maps the dokumenty reply to a document-list query; each repeated dokument element becomes one
 * ListaDokumentowItem, and kod comes from Response.
 */
using System.Xml.Serialization;

namespace WeldeRia.MK.ECommerce.FakturaXL.Model
{
    [XmlRoot(ElementName = "dokumenty", Namespace = "")]
    public class ListaDokumentowResponse : Response
    {
        public ListaDokumentowResponse() : base()
        {
        }

        [XmlElement(ElementName = "dokument", Namespace = "")]
        public ListaDokumentowItem[] Dokument { get; set; }
    }
}
