/*
 * Base of each request body; it adds the api_token element to every subclass's XML.
 */
using WeldeRia.MK.ECommerce.FakturaXL.Generic;
using System.Xml.Serialization;

namespace WeldeRia.MK.ECommerce.FakturaXL.Model
{
    public abstract class Request : IRequest
    {
        [XmlElement(ElementName = "api_token", Namespace = "")]
        public string ApiToken { get; set; }
    }
}
