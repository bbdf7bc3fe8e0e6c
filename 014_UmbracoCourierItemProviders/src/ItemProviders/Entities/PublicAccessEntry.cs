/*
 * An access entry for a protected node. It holds the guids of the protected, login and no-access
 * nodes plus its rules, and overrides ItemId only to mark it HashIgnore.
 */
using System;
using System.Collections.Generic;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.ItemProviders.ItemProviders.Entities
{
    public class PublicAccessEntry : Item
    {
        public PublicAccessEntry()
        {
            // Rules starts empty, so a new entry has no rules until some are added.
            Rules = new List<PublicAccessRule>();
        }

        [HashIgnore]
        public override ItemIdentifier ItemId { get; set; }

        public Guid ProtectedNodeId { get; set; }
        public Guid LoginNodeId { get; set; }
        public Guid NoAccessNodeId { get; set; }
        public List<PublicAccessRule> Rules { get; set; }
    }
}
