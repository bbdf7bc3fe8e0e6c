using System.Xml.Serialization;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders.Entities
{
    /// <summary>
    /// Represents a domain and culture assigned to a document.
    /// </summary>
    public class DocumentDomain
    {
        /// <summary>
        /// A domain name and the culture assigned to it.
        /// </summary>
        public string Domain { get; set; }
        public string Culture { get; set; }
    }
}
