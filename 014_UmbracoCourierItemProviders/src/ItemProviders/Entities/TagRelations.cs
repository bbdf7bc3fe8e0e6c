/*
 * Describes tag relations as a Courier item, holding a list of tags that each pair a value and
 * group with a node's unique identifier.
 */
using System;
using System.Collections.Generic;
using Umbraco.Courier.Core;
using System.Xml.Serialization;

namespace Umbraco.Courier.ItemProviders.ItemProviders.Entities
{
    /// <summary>
    /// Relation item
    /// </summary>
    [Serializable, XmlRoot("TagRelations", Namespace = "urn:Umbraco.Courier.ItemProviders.TagRelationsItemProvider")]
    public class TagRelations : Item
    {
        /// <summary>
        /// Has no initializer, so it stays null until assigned.
        /// </summary>
        public List<Tag> Tags { get; set; }
    }

    public class Tag
    {
        public int Id { get; set; }

        public string Value { get; set; }

        public string Group { get; set; }

        public Guid NodeUniqueId { get; set; }
    }
}
