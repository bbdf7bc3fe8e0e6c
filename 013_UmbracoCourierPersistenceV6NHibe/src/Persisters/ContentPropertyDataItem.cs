/*
 * Reads and writes the property values of one content, media or blueprint node through the current
 * NHibernate session, with the node named by a guid in the item id. PersistItem finds the node and
 * its newest version, then walks the composite property types of the item's content type and
 * creates or updates one stored row per type. RetrieveItem goes the other way and turns each
 * stored row into a ContentProperty, taking the value from the column that matches the data type's
 * db type. Both methods match incoming and stored properties through the two private finders. The
 * finders compare by alias or by property-type unique id, depending on
 * UmbracoCompatibilityHelper.PropertyTypesHaveUniqueIds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    [ItemCrudAttribute(typeof(ContentPropertyData), typeof(NHibernateProvider))]
    public class ContentPropertyDataItem : NHibernateItemCrud<ContentPropertyData>
    {
        /// <summary>
        /// Currently not supported
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public override bool DeleteItem(ItemIdentifier itemId)
        {
            throw new NotImplementedException();
        }

        public override ContentPropertyData PersistItem(ContentPropertyData item)
        {
            var session = base.GetCurrentSession();
            // Write the session's pending rows first. The session flushes only at commit, so
            // the document version persisted before these values in the same session (a deployment
            // or a seed: its cmsDocument row has a guid key and waits for the flush) was not found
            // below and the values were dropped without a word.
            session.Flush();

            var nodeKey = item.ItemId.Id;

            Guid key;
            // An id that is not a guid returns the item unchanged: nothing is written and
            // PostProcess is not set.
            if (!Guid.TryParse(nodeKey, out key))
            {
                return item;
            }

            var node = CmsNodeHelper.GetNode(key, session);

            //For now, if the node does not exist, we don't persist the properties, the user must include the node in the deployment, so we set it's validity to false
            //which means it will be added in a post deployment persistence run.
            if (node == null)
            {
                // Mark the item as invalid -> will be persisted in second run
                item.PostProcess = true;
                return item;
            }

            ISet<CmsPropertyData> properties;
            Guid contentVersionId;

            // Selects which kind of content type the composition lookup below searches. Documents
            // and blueprints both keep DocumentType; only media switches to MediaType.
            Guid contentTypeObjectType = UmbracoNodeObjectTypeIds.DocumentType;

            if (node.NodeObjectType == UmbracoNodeObjectTypeIds.Media)
            {
                // The media version is looked up by the node's integer id, whereas documents and
                // blueprints below are looked up by the guid key.
                var version = MediaHelper.GetMediaVersion(node.Id, session);

                if (version == null)
                {
                    throw new NullReferenceException("Could not resolve a media version for id " + node.Id);
                }

                properties = version.CmsPropertyData;
                contentVersionId = version.VersionId;
                contentTypeObjectType = UmbracoNodeObjectTypeIds.MediaType;
            }
            else
            {
                // Documents and blueprints go through the same GetNewestVersion call; only the
                // helper instance differs.
                var helper = node.NodeObjectType == UmbracoNodeObjectTypeIds.Blueprint ? BlueprintHelper : DocumentHelper;
                var version = helper.GetNewestVersion(key, session);

                if (version != null)
                {
                    properties = version.ContentVersion.CmsPropertyData;
                    contentVersionId = version.VersionId;
                }
                else
                {
                    // When a node exists but has no version, the item is returned without writes
                    // and without PostProcess. A missing node, by contrast, is queued for a second
                    // run.
                    return item;
                }
            }

            // A snapshot of the rows as they were before the loop. New rows are added to
            // properties while the loop runs, and lookups always search this array, not the set
            // being changed.
            var data = properties.ToArray();

            var all = ContentTypeHelper.GetCompositePropertyTypes(item.ContentTypeAlias, contentTypeObjectType, session);
            // Ordering by SortOrder and then Id gives a fixed order in which rows are created and
            // saved.
            foreach (var pt in all.OrderBy(x => x.SortOrder).ThenBy(x => x.Id))
            {
                var incomingPropertyData = FindContentProperty(item.Data, pt);
                if (incomingPropertyData != null)
                {
                    var current = FindCmsPropertyData(data, pt);
                    if (current == null)
                    {
                        //create new
                        current = PropertyDataHelper.Create(incomingPropertyData, pt, node, session);
                        // The row is tied to the version found above, so the values land on the
                        // newest version.
                        current.VersionId = contentVersionId;
                        properties.Add(current);

                        session.Save(current);
                    }
                    else
                    {
                        //update
                        current = PropertyDataHelper.Update(incomingPropertyData, current, node, session);
                        current.VersionId = contentVersionId;
                        session.Update(current);
                    }
                }
                else
                {
                    // A property type with no incoming value only gets an empty row if none
                    // exists, and existing rows keep their stored value. Example: the type has A
                    // and B and only A arrives; a stored B stays as it is, and a missing B is
                    // created with null data.
                    var current = FindCmsPropertyData(data, pt);
                    if (current == null)
                    {
                        current = PropertyDataHelper.Create(null, pt, node, session);
                        current.VersionId = contentVersionId;
                        properties.Add(current);

                        session.Save(current);
                    }
                }
            }

            // The same item is returned on every path that writes.
            return item;
        }

        public override ContentPropertyData RetrieveItem(ItemIdentifier itemId)
        {
            string nodeKey = itemId.Id;
            var session = base.GetCurrentSession();

            Guid key;
            // Both a non-guid id and an unknown node give null rather than an exception.
            if (!Guid.TryParse(nodeKey, out key))
            {
                return null;
            }

            var node = CmsNodeHelper.GetNode(key, session);

            if (node == null)
            {
                return null;
            }

            ISet<CmsPropertyData> properties;
            CmsContentVersion version = null;
            // currentType is used only to build the Name below.
            var currentType = "Document";

            // Stays false for media, because only documents and blueprints carry a Published flag
            // here.
            bool isPublished = false;

            if (node.NodeObjectType == UmbracoNodeObjectTypeIds.Media)
            {
                currentType = "Media";

                version = MediaHelper.GetMediaVersion(node.Id, session);
                if (version == null)
                {
                    throw new NullReferenceException(
                        "No media version could be retrieved with id: " + key + ", however an UmbracoNode was found with Id: " + node.Id +
                        ", the database has inconsistent data");
                }

                properties = version.CmsPropertyData;
            }
            else
            {
                currentType = node.NodeObjectType == UmbracoNodeObjectTypeIds.Blueprint ? "Blueprint" : "Document";
                var helper = node.NodeObjectType == UmbracoNodeObjectTypeIds.Blueprint ? BlueprintHelper : DocumentHelper;
                 
                CmsDocument document = null;

                document = helper.GetNewestVersion(key, session);

                if (document == null)
                {
                    throw new NullReferenceException("No document could be retrieved with id: " + key + ", however an UmbracoNode was found with Id: " + node.Id +
                        ", the database has incosistent data");
                }

                version = document.ContentVersion;
                isPublished = document.Published;
                properties = version.CmsPropertyData;
            }

            var contentProperties = new ContentPropertyData();
            contentProperties.Data = new List<ContentProperty>();

            contentProperties.ItemId = itemId;
            // Example: a media node with Text "Banner" gives "Media Banner Property Data".
            contentProperties.Name = currentType + " " + node.Text + " Property Data";

            contentProperties.NodeObjectType = node.NodeObjectType.Value;
            contentProperties.ContentUniqueId = node.UniqueId.Value;
            contentProperties.ContentTypeAlias = version.CmsContent.CmsContentType.Alias;
            contentProperties.Published = isPublished;

            // This is the same object as contentProperties, not a copy.
            var protocolProperties = contentProperties;

            foreach (var data in properties)
            {
                // Rows without a property type are skipped, because their alias and data type
                // cannot be resolved.
                if (data.CmsPropertyType != null)
                {
                    var prop = new ContentProperty();

                    var dataType = DataTypeHelper.Get(data.CmsPropertyType.DataTypeId, session);
                    // The comparison ignores case. Example: "Integer" reads DataInt, while
                    // "nvarchar" or any unrecognised db type falls through to DataNvarchar.
                    switch (dataType.DbType.ToLower())
                    {
                        case "integer":
                            prop.Value = data.DataInt;
                            break;
                        case "decimal":
                            prop.Value = data.DataDecimal;
                            break;
                        case "ntext":
                            prop.Value = data.DataNtext;
                            break;
                        case "date":
                            prop.Value = data.DataDate;
                            break;
                        default:
                            prop.Value = data.DataNvarchar;
                            break;
                    }

                    prop.Alias = data.CmsPropertyType.Alias;
                    prop.DataType = dataType.UmbracoNode.UniqueId.Value;
                    prop.DBType = dataType.DbType;
                    prop.PropertyEditorAlias = dataType.PropertyEditorAlias;
                    // The UniqueId is only sent when property types have one. Otherwise it stays
                    // unset and PersistItem matches by alias instead.
                    if (UmbracoCompatibilityHelper.PropertyTypesHaveUniqueIds)
                    {
                        prop.UniqueId = data.CmsPropertyType.UniqueId;
                    }
                    protocolProperties.Data.Add(prop);
                }
            }

            return contentProperties;
        }

        /// <summary>
        /// Returns the first incoming property that matches, so a duplicate alias or unique id
        /// after the first is ignored.
        /// </summary>
        private ContentProperty FindContentProperty(IEnumerable<ContentProperty> properties, CmsPropertyType cmsPropertyType)
        {
            if (!UmbracoCompatibilityHelper.PropertyTypesHaveUniqueIds)
            {
                return properties.FirstOrDefault(f => f.Alias == cmsPropertyType.Alias);
            }
            else
            {
                return properties.FirstOrDefault(f => f.UniqueId == cmsPropertyType.UniqueId);
            }
        }

        /// <summary>
        /// Works like FindContentProperty over stored rows, skipping rows whose property type is
        /// null.
        /// </summary>
        private CmsPropertyData FindCmsPropertyData(CmsPropertyData[] properties, CmsPropertyType cmsPropertyType)
        {
            if (!UmbracoCompatibilityHelper.PropertyTypesHaveUniqueIds)
            {
                return properties.FirstOrDefault(f => f.CmsPropertyType != null && f.CmsPropertyType.Alias == cmsPropertyType.Alias);
            }
            else
            {
                return properties.FirstOrDefault(f => f.CmsPropertyType != null && f.CmsPropertyType.UniqueId == cmsPropertyType.UniqueId);
            }
        }
    }
}
