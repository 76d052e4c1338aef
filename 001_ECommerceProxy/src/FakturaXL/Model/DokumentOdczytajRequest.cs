/*
 * Request naming one document by integer id, serialized as a "dokument" root with a "dokument_id"
 * element.
 */
using WeldeRia.MK.ECommerce.Generic;
using WeldeRia.MK.ECommerce.Generic.Model;
using System.Xml;
using System.Xml.Serialization;

namespace WeldeRia.MK.ECommerce.FakturaXL.Model
{
    [XmlRoot(ElementName="dokument", Namespace="")]
    public class DokumentOdczytajRequest : Request
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to build the type.
        /// </summary>
        public DokumentOdczytajRequest()
        {

        }

        public DokumentOdczytajRequest(int dokumentId)
        {
            DokumentId = dokumentId;
        }

        [XmlElement(ElementName = "dokument_id", Namespace = "")]
        public int DokumentId { get; set; }
    }

}
