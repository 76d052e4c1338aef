/*
 * Department-list request; serialized as a "dokument" root carrying only the Request base members.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace WeldeRia.MK.ECommerce.FakturaXL.Model
{
	[Serializable()]
	[System.Xml.Serialization.XmlRoot(ElementName="dokument", Namespace="")]
	public class ListaDzialowRequest: Request
    {
        public ListaDzialowRequest()
        {
        }
	}
}
