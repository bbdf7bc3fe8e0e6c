/*
 * Deployable domain assignment: a domain name, a culture alias and the node it belongs to.
 */
using System;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders
{
    public class DomainCultureItem : Item
    {
        public string CultureAlias { get; set; }

        /// <summary>
        /// Domain Name
        /// </summary>	
        public string DomainName { get; set; }

        /// <summary>
        /// Guid.Empty makes DomainCultureProvider skip the document dependency.
        /// </summary>
        public Guid NodeId { get; set; }
    }
}
