/*
 * XML-serializable model of an access configuration. The "access" root holds "page" entries, each
 * with id, login page and no-rights page attributes, a simple flag and nested "group" entries that
 * carry group aliases and rule ids.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Umbraco.Courier.ItemProviders
{
    [XmlType(AnonymousType = true), XmlRoot(elementName: "access")]
    public class AccessConfig
    {
        [XmlElement("page")]
        public List<AccessConfigPage> Pages { get; set; }
    }

    [XmlType(AnonymousType = true)]
    public class AccessConfigPage
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("loginPage")]
        public string LoginPage { get; set; }

        [XmlAttribute("noRightsPage")]
        public string NoRightsPage { get; set; }

        /// <summary>
        /// Kept as the raw attribute string; nothing here parses it to a bool.
        /// </summary>
        [XmlAttribute("simple")]
        public string Simple { get; set; }

        /// <summary>
        /// XmlElement on a list makes each group a repeated "group" child directly under "page",
        /// with no wrapping element.
        /// </summary>
        [XmlElement("group")]
        public List<AccessConfigPageGroup> Groups { get; set; }

        [Core.HashIgnore, XmlAttribute("accessId")]
        public string AccessId { get; set; }
    }

    [XmlType(AnonymousType = true)]
    public class AccessConfigPageGroup
    {
        /// <summary>
        /// Gets or sets the group alias
        /// </summary>
        [XmlAttribute("id")]
        public string GroupAlias { get; set; }

        [XmlAttribute("accessRuleId")]
        [Core.HashIgnore]
        public string AccessRuleId { get; set; }
    }
}
