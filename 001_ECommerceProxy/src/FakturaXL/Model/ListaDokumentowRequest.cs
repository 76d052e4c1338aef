/*
 * Describes the XML body of a document-list query, serialized under a root element dokument with
 * an empty namespace; besides the inherited api_token it sends dates and filters as plain strings.
 */
using System.Xml.Serialization;

namespace WeldeRia.MK.ECommerce.FakturaXL.Model
{
    [XmlRoot(ElementName = "dokument", Namespace = "")]
    public class ListaDokumentowRequest : Request
    {
        public ListaDokumentowRequest() : base()
        {
        }

        /// <summary>
        /// Data w formacie YYYY-MM-DD
        /// </summary>
        [XmlElement(ElementName = "data_od", Namespace = "")]
        public string DataOd { get; set; }
        /// <summary>
        /// Data w formacie YYYY-MM-DD
        /// </summary>
        [XmlElement(ElementName = "data_do", Namespace = "")]
        public string DataDo { get; set; }
        /// <summary>
        /// An id the service does not know comes back as kod 8, which Response.SprawdzKod turns
        /// into an exception.
        /// </summary>
        [XmlElement(ElementName = "id_dzialy_firmy", Namespace = "")]
        public string IdDzialyFirmy { get; set; }
        [XmlElement(ElementName = "wybrany_typ_dokumentu", Namespace = "")]
        public string WybranyTypDokumentu { get; set; }
    }
}
