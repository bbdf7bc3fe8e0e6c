/*
 * Links the tags of one property to a node, by node id and property type alias.
 */
using System;
using System.Collections.Generic;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders
{
    public class TagRelation
    {
        /// <summary>
        /// Leaves Tags null; only the two-argument constructor creates the list.
        /// </summary>
        public TagRelation()
        {
        }

        public Guid NodeId { get; set; }
        public string PropertyTypeAlias { get; set; }

        /// <summary>
        /// Marked HashIgnore, so the tag list is left out of the hash.
        /// </summary>
        [HashIgnore]
        public List<Tag> Tags { get; set; }

        public TagRelation(Guid nodeId, string propertyTypeAlias)
        {
            Tags = new List<Tag>();
            NodeId = nodeId;
            PropertyTypeAlias = propertyTypeAlias;
        }
    }
}
