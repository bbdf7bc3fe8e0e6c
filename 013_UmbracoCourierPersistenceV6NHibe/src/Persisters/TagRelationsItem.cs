using System;
using System.Linq;
using System.Collections.Generic;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;
using Umbraco.Courier.ItemProviders;


namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{

    /// <summary>
    /// Persists the tags attached to one content node, grouped per property type alias, and
    /// reconciles them against the tag relations already stored for that node.
    /// </summary>
    [ItemCrud(typeof(TagRelations), typeof(NHibernateProvider))]
    public class TagRelationsItem : NHibernateItemCrud<TagRelations>
    {
        public override bool DeleteItem(Core.ItemIdentifier itemId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Missing content type or node id only logs a warning and returns the item unchanged, so
        /// nothing is written for it.
        /// </summary>
        public override TagRelations PersistItem(TagRelations item)
        {
            var session = GetCurrentSession();

            // find the content type of the item
            var contentType = ContentTypeHelper.GetContentTypeForContent(item.AssociatedNodeId, session);
            if (contentType == null)
            {                
                CourierLogHelper.Warn<TagRelationsItem>("No content type found for node id: " + item.AssociatedNodeId + " cannot add tag relations");
                return item;
            }

            // get the content item
            var contentItemId = base.ExecutionContext.DatabasePersistence.GetNodeId(item.AssociatedNodeId, item.AssociatedNodeObjectType);

            // A node id of 0 means the unique id did not resolve to a node in this environment.
            if (contentItemId == 0)
            {
                //no contentItem found, we can't add this tags
                CourierLogHelper.Warn<TagRelationsItem>("No node id found for unique id: " + item.AssociatedNodeId + " cannot add tag relations");
                return item;
            }
        
            //get the recorded tags items recorded against any of the source content item's properties
            var tags = TagHelper.GetTags(item.AssociatedNodeId, session);

            //get all recorded tag relations for this content item
            var currTagRelations = TagHelper.GetTagRelations(item.AssociatedNodeId, session).ToArray();

            var attachedTagRelations = new List<CmsTagRelationship>();

            // Properties whose alias is not on the content type are skipped, so their tags are
            // neither added nor kept in the attached list.
            foreach (var propertyTags in item.PropertyTagRelations)
            {
                var propertyType = ContentTypeHelper.GetCompositePropertyType(contentType, propertyTags.PropertyTypeAlias, session);
                if (propertyType == null)
                {
                    CourierLogHelper.Warn<TagRelationsItem>("No property Type found for property alias: {0} on content type alias: {1} (content type id = {2} / {3}), cannot add tag relations",
                                 () => propertyTags.PropertyTypeAlias,
                                 () => contentType.Alias,
                                 () => contentType.UmbracoNode.Id,
                                 () => contentType.UmbracoNode.UniqueId);
                    continue;
                }

                foreach (var tag in propertyTags.Tags)
                {
                    //get the tag, attempt to find it in the lookup table of content item tags recorded against an attached property
                    var cmsTag = tags.ContainsKey(propertyTags.PropertyTypeAlias) ? (from x in tags[propertyTags.PropertyTypeAlias]
                                                                        where x.Tag == tag.Name && x.Group == tag.Group
                                                                        select x).FirstOrDefault() : null;

                    //tag was not found, look for it in umbraco's tag db
                    if (cmsTag == null)
                    {
                        // Only when the tag is not recorded on this property is the global tag
                        // table searched by name and group before a new tag is created.
                        cmsTag = TagHelper.GetTag(tag.Name, tag.Group, session);
                        if (cmsTag == null)
                        {
                            //tag not found at all so create it in umbraco's tag db
                            cmsTag = new CmsTag
                            {
                                ParentId = null,
                                Tag = tag.Name,
                                Group = tag.Group
                            };
                            session.Save(cmsTag);

                            // The id is read back right after Save so the relation below can point
                            // at the new tag.
                            tag.TagId = cmsTag.Id;
                        }
                    }

                    //see if a tag relation exists between the content item id, property and the tag
                    var tagPropRelation = (from x in currTagRelations where x.PropertyTypeId == propertyType.Id && x.TagId == cmsTag.Id && x.NodeId == contentItemId select x).SingleOrDefault();
                    // SingleOrDefault throws if more than one stored relation matches the same
                    // property, tag and node.
                    if (tagPropRelation == null)
                    {
                        tagPropRelation = new CmsTagRelationship
                        {
                            TagId = cmsTag.Id,
                            PropertyTypeId = propertyType.Id,
                            NodeId = contentItemId
                        };
                        session.Save(tagPropRelation);
                    }
                    else
                    {
                        //this shouldn't be required but we'll update anyways
                        tagPropRelation.PropertyTypeId = propertyType.Id;
                        tagPropRelation.TagId = cmsTag.Id;
                        tagPropRelation.NodeId = contentItemId;
                        session.Update(tagPropRelation);
                    }

                    // Both new and updated relations go in this list, so the removal step below
                    // keeps every relation matched in this call.
                    attachedTagRelations.Add(tagPropRelation);
                }
            }

            //need to get the tag relations to remove (get all existing ones that don't exist in the list of ones being attached)
            var tagRelationsToRemove = currTagRelations.Except(attachedTagRelations).ToArray();
            // Any stored relation for the node not matched above is removed, including those on
            // skipped properties.
            TagHelper.RemoveTagRelations(tagRelationsToRemove, session);

            //force session flush
            session.Flush();

            //this will ensure that cached tags are cleared within umbraco, otherwise umb will return tags
            // that are possibly not valid when syncing a single item, for example, when only tags are associated 
            // with a content item OR if the content item was synced first, then on re-sync there is already cached tags being
            // returned and the item will not show any changes
            TagHelper.ClearTagCache(item.AssociatedNodeId, contentItemId);

            return item;
        }

        /// <summary>
        /// The identifier must hold a Guid string; Guid.Parse throws on anything else.
        /// </summary>
        public override TagRelations RetrieveItem(Core.ItemIdentifier itemId)
        {
            var session = GetCurrentSession();

            var nodeUniqueId = Guid.Parse(itemId.Id);

            var currNode = CmsNodeHelper.GetNode(nodeUniqueId, session);
            if (currNode == null)
            {
                CourierLogHelper.Warn<TagRelationsItem>("No umbracoNode found with id {0}", () => nodeUniqueId);
                return null;
            }

            // Without an object type the item cannot be built, so the node is reported as missing
            // by returning null.
            if (currNode.NodeObjectType == null)
            {
                CourierLogHelper.Warn<TagRelationsItem>("The umbracoNode with id {0} has no NodeObjectType", () => nodeUniqueId);
                return null;    
            }

            var item = new TagRelations(base.ExecutionContext, nodeUniqueId, currNode.NodeObjectType.Value);
            item.Name = "Tags from node ID: " + itemId.Id;
            
            var tags = TagHelper.GetTags(nodeUniqueId, session);
            // Each key is a property alias and becomes one TagRelation holding all tags recorded
            // on that property.
            foreach (var tag in tags)
            {
                var propTagRelations = new TagRelation(nodeUniqueId, tag.Key);
                item.PropertyTagRelations.Add(propTagRelations);
                foreach (var tagRel in tag.Value)
                {
                    propTagRelations.Tags.Add(new Tag(tagRel.Group, tagRel.Tag, tagRel.Id));
                }
            }

            return item;
        }

        
    }
}
