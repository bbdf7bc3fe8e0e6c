/*
 * Relation type item: unique id, alias, display name, a bidirectional flag, and parent and child
 * object type guids.
 */
using System;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders
{
    public class RelationType : Item
    {
        public Guid UniqueId { get; set; }
        public string Alias { get; set; }
        public bool Bidirectional { get; set; }
        public Guid ChildObjectType { get; set; }
        public Guid ParentObjectType { get; set; }
        public string RelationTypeName { get; set; }
    }
}
