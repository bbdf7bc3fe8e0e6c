/*
 * Relation between two items, given by parent and child guids, under a relation type alias. The
 * full constructor rejects a null alias and builds ItemId from the numeric relation id.
 * Dependencies, Resources, ItemId and the creation time are kept out of the hash, so relations
 * that differ only in those fields hash alike.
 */
using System;
using Umbraco.Courier.Core;
using System.Xml.Serialization;
using Umbraco.Courier.Core.Exceptions;

namespace Umbraco.Courier.ItemProviders
{
    public class Relation : Item
    {
        public Relation() {}

        
        public Relation(ExecutionContext ctx, int relId, Guid parentId, Guid childId, string relationTypeAlias, DateTime createTime)
        {
            if (relationTypeAlias == null) throw new ArgumentNullException("relationTypeAlias");

            ParentId = parentId;
            ChildId = childId;
            RelationTypeAlias = relationTypeAlias;
            DateTime = createTime;
            // Example: relId 42 becomes the item id "42" under RelationItemProviderGuid.
            ItemId = ctx.CreateId(relId.ToString(), ItemProviderIds.RelationItemProviderGuid);
        }

        
        [XmlIgnore]
        [HashIgnore]
        public override DependencyCollection Dependencies { get; set; }

        [XmlIgnore]
        [HashIgnore]        
        public override ResourceCollection Resources { get; set; }

        [XmlIgnore]
        [HashIgnore]
        public override ItemIdentifier ItemId { get; set; }

        public string RelationTypeAlias { get; set; }
        public Guid ChildId { get; set; }
        public Guid ParentId { get; set; }
        [HashIgnore]
        public DateTime DateTime { get; set; }
        public string Comment { get; set; }
    }
}
