/*
 * Maps relation rows read through the NHibernate session to Courier Relation items, and writes
 * them back. AvailableItems lists every relation as one flat root-level set. RetrieveItem loads a
 * single relation by its integer id. PersistItem resolves the parent node, the child node and the
 * relation type from the item's values. It then inserts a new relation row, or updates the
 * existing row that joins the same parent and child under the same type alias.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    [ItemCrud(typeof(Relation), typeof(NHibernateProvider))]
    public class RelationItem : NHibernateItemCrud<Relation>
    {
        public override List<SystemItem> AvailableItems(ItemIdentifier itemId)
        {
            // Relations have no hierarchy. Any non-null itemId is a request for children, and
            // there are none, so only the root request (null) lists anything.
            if (itemId != null)
            {
                return new List<SystemItem>();
            }

            var session = GetCurrentSession();
            // An unfiltered criteria query loads every relation row. All of them go through
            // RelationHelper in a single conversion.
            var umbracoRelations = session.CreateCriteria<UmbracoRelation>().List<UmbracoRelation>().ToArray();
            var items = new List<SystemItem>();

            var relations = RelationHelper.ConvertAllRelations(umbracoRelations);

            foreach (Relation relation in relations)
            {
                items.Add(new SystemItem
                {
                    Name = "Relation: " + relation.ItemId,
                    HasChildren = false,
                    ItemId = relation.ItemId
                });
            }

            return items;
        }

        public override bool DeleteItem(ItemIdentifier itemId)
        {
            throw new NotImplementedException();
        }

        public override Relation PersistItem(Relation item)
        {
            var session = GetCurrentSession();
            // If the parent, the child or the relation type is missing, the method logs it and
            // returns the item unchanged. No row is written and no ItemId is assigned.
            UmbracoNode parent = CmsNodeHelper.GetNode(item.ParentId, session);

            if (parent == null)
            {
                CourierLogHelper.Info<RelationItem>("No node found with id " + item.ParentId);
                return item;
            }

            UmbracoNode child = CmsNodeHelper.GetNode(item.ChildId, session);

            if (child == null)
            {
                CourierLogHelper.Info<RelationItem>("The child node does not exist " + item.ChildId);
                return item;
            }

            // The match looks among the parent's child relations for one with the same child id
            // and type alias. So each pair of nodes carries at most one relation per alias here.
            UmbracoRelation existingRelation = parent.ChildRelations.FirstOrDefault(x => x.ChildId == child.Id && x.UmbracoRelationType.Alias == item.RelationTypeAlias);
            UmbracoRelationType relationType = RelationHelper.GetRelationType(item.RelationTypeAlias, session);

            if (relationType == null)
            {
                CourierLogHelper.Info<RelationItem>("The relation type does not exist " + item.RelationTypeAlias);
                return item;
            }

            // The ItemId is created only after every lookup succeeds. Its Id is replaced below
            // with the database id.
            if (item.ItemId == null)
            {
                item.ItemId = ExecutionContext.CreateNewStringId(ItemProviderIds.RelationItemProviderGuid);
            }

            if (existingRelation == null)
            {
                var umbracoRelation = new UmbracoRelation
                                          {
                                              
                                              UmbracoRelationType = relationType, 
                                              Comment = item.Comment,
                                              Datetime = item.DateTime,
                                              ChildId = child.Id,
                                              ParentId = parent.Id
                                          };

                // The new relation is added to both nodes' collections so the in-memory parent and
                // child agree with the saved row within this session.
                parent.ChildRelations.Add(umbracoRelation);
                child.ParentRelations.Add(umbracoRelation);
                session.Save(umbracoRelation);
                // The id is read after Save, which gives the new row its identifier. For example,
                // an id of 42 becomes the invariant string "42".
                item.ItemId.Id = umbracoRelation.Id.ToInvariantString();
                item.Name = "Relation: " + item.ItemId;
            }
            else
            {
                RelationHelper.UpdateRelation(item, existingRelation, relationType, child, parent);

                session.Update(existingRelation);
                item.ItemId.Id = existingRelation.Id.ToInvariantString();
                item.Name = "Relation: " + item.ItemId;
            }

            return item;
        }

        public override Relation RetrieveItem(ItemIdentifier itemId)
        {
            var session = GetCurrentSession();
            UmbracoRelation existingRelation;

            // Ids must parse as Int32. A value such as "abc" throws, while a numeric id with no
            // matching row returns null.
            if (Int32.TryParse(itemId.Id, out int id))
            {
                existingRelation = RelationHelper.GetRelation(id, session);

                if (existingRelation == null)
                {
                    return null;
                }
            }
            else
            {
                throw new InvalidOperationException("The id of a relation must be an integer");
            }

            // Uses the same conversion as AvailableItems, so listed and retrieved relations are
            // shaped alike.
            var relations = RelationHelper.ConvertAllRelations(new UmbracoRelation[] {existingRelation});

            return relations[0];
        }
    }
}
