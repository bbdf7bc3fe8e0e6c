/*
 * Maps relation types to Courier RelationType items. Their identity depends on
 * UmbracoCompatibilityHelper.RelationTypesHaveUniqueIds. When it is true, ItemId.Id holds the
 * type's UniqueId Guid as a string; otherwise it holds the alias. AvailableItems lists every type
 * at the root, and RetrieveItem builds an item from the stored row. PersistItem finds the row
 * through RelationHelper.GetRelationType by ItemId, inserts or updates it, and writes the
 * resulting UniqueId and id back onto the item. GetPredictableGuid fills in a UniqueId derived
 * from the alias whenever no Guid is supplied or stored.
 */
using System;
using System.Collections.Generic;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    [ItemCrud(typeof(RelationType), typeof(NHibernateProvider))]
    public class RelationTypeItem : NHibernateItemCrud<RelationType>
    {
        public override List<SystemItem> AvailableItems(ItemIdentifier itemId)
        {
            // Relation types are flat, so any request for children gets an empty list.
            if (itemId != null)
            {
                return new List<SystemItem>();
            }

            var session = GetCurrentSession();
            var relations = RelationHelper.GetAllRelationTypes(session);
            var items = new List<SystemItem>();

            foreach (UmbracoRelationType relation in relations)
            {
                // The id built here follows the same Guid-or-alias rule that PersistItem writes
                // back, so listed ids and persisted ids match.
                items.Add(new SystemItem
                              {
                                  Name = "RelationType: " + relation.Name,
                                  HasChildren = false,
                                  ItemId =  ExecutionContext.CreateId(UmbracoCompatibilityHelper.RelationTypesHaveUniqueIds? relation.UniqueId.Value.ToString(): relation.Alias, ItemProviderIds.relationTypeItemProviderGuid)
                              });
            }

            return items;
        }

        public override bool DeleteItem(ItemIdentifier itemId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The same alias always yields the same Guid. For alias "a", the string
        /// "relationType____a____a" is converted with ToGuid. When types have no unique ids, the
        /// result is Guid.Empty.
        /// </summary>
        private Guid GetPredictableGuid(string alias)
        {
            return UmbracoCompatibilityHelper.RelationTypesHaveUniqueIds ? ("relationType____" + alias + "____" + alias).ToGuid() : Guid.Empty;
        }

        public override RelationType PersistItem(RelationType item)
        {
            var session = GetCurrentSession();

            // The kind of new id follows the compatibility flag: a Guid id when types carry unique
            // ids, and a string id when they are keyed by alias.
            if (item.ItemId == null)
            {
                item.ItemId = UmbracoCompatibilityHelper.RelationTypesHaveUniqueIds
                                     ? ExecutionContext.CreateNewGuidId(ItemProviderIds.relationTypeItemProviderGuid)
                                     : ExecutionContext.CreateNewStringId(ItemProviderIds.relationTypeItemProviderGuid);
            }

            // This lookup by ItemId alone decides between insert and update.
            UmbracoRelationType existingRelationType = RelationHelper.GetRelationType(item.ItemId, session);

            if (existingRelationType == null)
            {
                // A non-empty incoming UniqueId is kept. Otherwise the predictable alias-based
                // Guid is used, which is Guid.Empty when the flag is off.
                existingRelationType = new UmbracoRelationType
                                           {
                                               Alias = item.Alias,
                                               Name = item.RelationTypeName,
                                               ChildObjectType = item.ChildObjectType,
                                               Dual = item.Bidirectional,
                                               ParentObjectType = item.ParentObjectType,
                                               UniqueId = item.UniqueId != Guid.Empty ? item.UniqueId : GetPredictableGuid(item.Alias)
                                           };

                session.Save(existingRelationType);
                // Both values come back from the saved row. A null UniqueId becomes Guid.Empty.
                // ItemId.Id is rewritten to the Guid string or the alias, so later lookups by this
                // ItemId find the same row.
                item.UniqueId = existingRelationType.UniqueId.GetValueOrDefault(Guid.Empty);
                item.ItemId.Id = UmbracoCompatibilityHelper.RelationTypesHaveUniqueIds ? existingRelationType.UniqueId.Value.ToString() : existingRelationType.Alias;
                item.Name = "RelationType: " + item.RelationTypeName;
            }
            else
            {
                // The update path writes back the same fields as the insert path, so callers get
                // the same shape from either branch.
                RelationHelper.UpdateRelationType(existingRelationType, item);

                session.Update(existingRelationType);
                item.UniqueId = existingRelationType.UniqueId.GetValueOrDefault(Guid.Empty);
                item.ItemId.Id = UmbracoCompatibilityHelper.RelationTypesHaveUniqueIds ? existingRelationType.UniqueId.Value.ToString() : existingRelationType.Alias;
                item.Name = "RelationType: " + item.RelationTypeName;
            }


            return item;
        }

        public override RelationType RetrieveItem(ItemIdentifier itemId)
        {
            var session = GetCurrentSession();
            UmbracoRelationType relationType = RelationHelper.GetRelationType(itemId, session);

            if (relationType == null)
            {
                return null;
            }

            // The ItemId reuses the requested id under this provider's Guid. When the UniqueId
            // column is null, the alias-derived Guid stands in, so repeated retrievals give the
            // same value.
            var newRelationType = new RelationType
                                          {
                                              Alias = relationType.Alias, 
                                              ItemId = ExecutionContext.CreateId(itemId.Id, ItemProviderIds.relationTypeItemProviderGuid), 
                                              ParentObjectType = relationType.ParentObjectType, 
                                              RelationTypeName = relationType.Name, 
                                              Bidirectional = relationType.Dual, 
                                              ChildObjectType = relationType.ChildObjectType, 
                                              Name = "RelationType: " + relationType.Name,
                                              UniqueId = relationType.UniqueId.GetValueOrDefault(GetPredictableGuid(relationType.Alias))
                                          };

            return newRelationType;
        }

    }
}
