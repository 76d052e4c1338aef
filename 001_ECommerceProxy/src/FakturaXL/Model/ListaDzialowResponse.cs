/*
 * Department-list reply: a "dokument" root whose "dzial" children fill the Dzial array.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace WeldeRia.MK.ECommerce.FakturaXL.Model
{
	[Serializable()]
	[System.Xml.Serialization.XmlRoot(ElementName="dokument", Namespace="", IsNullable=false)]
	public class ListaDzialowResponse: Response
    {
        public ListaDzialowResponse()
        {
        }

        /// <summary>
        /// The items sit directly under the root, with no wrapper element.
        /// </summary>
        [XmlElement(ElementName="dzial", Namespace="")]
		public Dzial[] Dzial { get; set; }
	}
}
