/*
 * Deployable item wrapping an access configuration, written to XML as an access element.
 */
using System.Xml.Serialization;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders
{
    public class Access : Item
    {
        [XmlElement("access")]
        public AccessConfig AccessConfig { get; set; }
    }
}
