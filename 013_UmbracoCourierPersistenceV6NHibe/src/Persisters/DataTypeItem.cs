/*
 * Maps Courier DataType items to Umbraco data type rows through the current NHibernate session,
 * which every method needs. PersistItem makes sure the item has an id and a synced unique id, then
 * either updates the matching CmsDataType or creates one, and optionally moves it into a
 * container. It then reconciles prevalues by alias: matching rows are updated, new aliases are
 * inserted and vanished ones are deleted. Database ids are written back onto the incoming
 * prevalues. RetrieveItem reverses the mapping from either a Guid or another id string.
 * AvailableItems lists every data type, but only at the root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;
using NHibernate;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    [ItemCrud(typeof(DataType), typeof(NHibernateProvider))]
    public class DataTypeItem : NHibernateItemCrud<DataType>
    {
        // Deleting is not offered for this item type (as for the other persisters); nothing in the program calls it.
        public override bool DeleteItem(ItemIdentifier itemId)
        {
            throw new NotImplementedException();
        }

        public override DataType PersistItem(DataType dataType)
        {
            if (dataType == null)
            {
                throw new ArgumentNullException("dataType");
            }
            // An item arriving without an id is given one from ExecutionContext under the data
            // type provider id.
            if(dataType.ItemId == null)
            {
                dataType.ItemId = ExecutionContext.CreateNewGuidId(ItemProviderIds.dataTypeItemProviderGuid);
            }


            //sync the unique ID
            dataType.SyncUniqueId(
              x => x.UniqueID,
              (x, guid) => { x.UniqueID = guid; });

            ISession session = GetCurrentSession();
            if (session == null)
            {
                throw new InvalidOperationException("Cannot proceeed without a valid current session");
            }
            // The result decides the path: an existing row is updated in place, otherwise a new
            // one is created.
            CmsDataType cmsDataType = DataTypeHelper.Get(dataType.UniqueID, session);
            if (cmsDataType != null)
            {
                //if the property editor has changed clear the  prevalues.
                bool prevaluesNeedClearing = cmsDataType.PropertyEditorAlias != dataType.PropertyEditorAlias;

                cmsDataType.PropertyEditorAlias = dataType.PropertyEditorAlias;
                cmsDataType.DbType = dataType.DataBaseDataType;
                cmsDataType.UmbracoNode.Text = dataType.Name;
                // Only a non-null, non-empty container Guid moves the type, otherwise its current
                // placement is kept; PutInContainer's return value replaces cmsDataType, so later
                // steps use that entity.
                if (dataType.ParentContainerId != null && dataType.ParentContainerId != Guid.Empty)
                {
                    cmsDataType = ContainerHelper.PutInContainer(dataType.ParentContainerId.Value, cmsDataType, session);
                }
                session.Update(cmsDataType);


                // Clearing runs after the Update and before the alias reconciliation below.
                if (prevaluesNeedClearing)
                {
                    DataTypeHelper.ClearPrevalues(cmsDataType,session);
                }

            }
            else
            {
                // New types are built by DataTypeHelper.Create and inserted with Save rather than
                // Update.
                cmsDataType = DataTypeHelper.Create(dataType, session);
                if (dataType.ParentContainerId != null && dataType.ParentContainerId != Guid.Empty)
                {
                    cmsDataType = ContainerHelper.PutInContainer(dataType.ParentContainerId.Value, cmsDataType, session);
                }
                session.Save(cmsDataType);
            }

            //prevalues
            var currentPreValues = cmsDataType.PreValues.ToList();
            string[]  currentPreValuesAliases =
                    currentPreValues.Select(x => x.Alias).Distinct().ToArray();

            var newPreValues = dataType.Prevalues;
            string[] newPreValueAliases =
                newPreValues.Select(x => x.Alias).Distinct().ToArray();

            // Example: stored aliases {a,b,c} and incoming {b,c,d} give existing {b,c}, create {d}
            // and delete {a}.
            string[]  existingAliases =
                    currentPreValuesAliases.Intersect(newPreValueAliases).ToArray();

            IEnumerable<string> createAliases =
                    newPreValueAliases.Except(existingAliases);

            IEnumerable<string>  deleteAliases =
                    currentPreValuesAliases.Except(existingAliases);

            foreach (string existingAlias in existingAliases)
            {
                CmsDataTypePreValue[] c =
                    currentPreValues.Where(x => x.Alias == existingAlias).ToArray();

                // Stored duplicates are ordered by Id; the row with the lowest Id is kept, and
                // each other row is deleted from both the session and the collection, with one
                // warning per removed row.
                if (c.Length > 1)
                {
                    //if theer is more than 1 prevalue with the same alias, generally this shound't happen
                    var validPrevalues = c.OrderBy(x => x.Id).ToArray();
                    //remove all but the first one
                    for (var i = 1; i < validPrevalues.Length; i++)
                    {
                        CourierLogHelper.Warn<DataTypeItem>("There are duplicate pre value aliases for a data type in the db, removing the older ones. Data Type: " + dataType.ItemId.Id);
                        session.Delete(validPrevalues[i]);
                        cmsDataType.PreValues.Remove(validPrevalues[i]);
                    }
                    // Reassigning c to the sorted array makes c[0] the kept row.
                    c = validPrevalues;
                }
                

                // d always has at least one entry here, because the alias comes from the
                // intersection; when the incoming side has duplicates, the first one is used.
                DataTypePrevalue[] d = newPreValues.Where(x => x.Alias == existingAlias).ToArray();
                if (d.Length > 1)
                {
                    //if theer is more than 1 new prevalue with the same alias, this is VERY bad, we don't know which to save.
                    CourierLogHelper.Warn<DataTypeItem>("There are duplicate pre value aliases for this data type " + dataType.ItemId.Id);
                }
                c[0].Value = d[0].Value;
                c[0].Sortorder = d[0].SortOrder;
                session.Update(c[0]);

                // The stored row's Id is copied back, so the caller's prevalues carry their
                // database ids.
                d[0].Id = c[0].Id;
            }

            //new prevalues
            foreach (string createAlias in createAliases)
            {
                DataTypePrevalue d =
                    newPreValues.Single(x => x.Alias == createAlias);

                // The new row is tied to its data type through the node id; its Id is read after
                // Save, once the session has assigned it.
                var cmsDataTypePreValue = new CmsDataTypePreValue
                    {
                        Value = d.Value,
                        DatatypeNodeId = cmsDataType.UmbracoNode.Id,
                        Sortorder = d.SortOrder,
                        Alias = d.Alias
                    };

                session.Save(cmsDataTypePreValue);

                cmsDataType.PreValues.Add(cmsDataTypePreValue);
                d.Id = cmsDataTypePreValue.Id;
            }

            foreach (string deleteAlias in deleteAliases)
            {
                // Aliases present only in the database are removed from both the session and the
                // entity's collection.
                CmsDataTypePreValue c =
                        currentPreValues.Single(x => x.Alias == deleteAlias);
                session.Delete(c);
                cmsDataType.PreValues.Remove(c);
            }

            // Items flagged for post-processing are marked as completely updated.
            if (dataType.PostProcess)
            {
                dataType.Status = ItemStatus.UpdatedComplete;
            }

            // This uses the same SortOrder-then-Alias order as RetrieveItem, so the returned item
            // lines up with a later read.
            dataType.Prevalues =
                        dataType.Prevalues.OrderBy(x => x.SortOrder).ThenBy(x => x.Alias).ToList();

            return dataType;
        }

        public override DataType RetrieveItem(ItemIdentifier itemId)
        {
            ISession session = GetCurrentSession();
            CmsDataType cmsDataType;

            Guid itemGuid;
            // A Guid id is looked up by unique id; any other string goes through the string
            // overload, and on a hit the id is rebuilt from the node's UniqueId, so a non-Guid
            // request still returns an item with a Guid-based id.
            if (Guid.TryParse(itemId.Id, out itemGuid))
            {
                cmsDataType = DataTypeHelper.Get(itemGuid, session);
            }
            else
            {
                cmsDataType = DataTypeHelper.Get(itemId.Id, session);

                if (cmsDataType != null)
                {
                    itemId =
                        ExecutionContext.CreateId(cmsDataType.UmbracoNode.UniqueId.ToString(), ItemProviderIds.dataTypeItemProviderGuid);
                }
            }

            if (cmsDataType != null)
            {
                var dataType = new DataType
                    {
                        ItemId = itemId,
                        Name = cmsDataType.UmbracoNode.Text,
                        UniqueID = cmsDataType.UmbracoNode.UniqueId.Value,
                        DataBaseDataType = cmsDataType.DbType,
                        PropertyEditorAlias = cmsDataType.PropertyEditorAlias,
                    };

                // Prevalues are copied in SortOrder-then-Alias order together with their row ids.
                foreach (CmsDataTypePreValue prevalue in
                    cmsDataType.PreValues.OrderBy(x => x.Sortorder)
                    .ThenBy(x => x.Alias).ToList())
                {
                    var p = new DataTypePrevalue
                                {
                                    Value = prevalue.Value,
                                    Alias = prevalue.Alias, 
                                    SortOrder = prevalue.Sortorder,
                                    Id = prevalue.Id
                                };
                    dataType.Prevalues.Add(p);
                }


                UmbracoNode parentForeignKeyUmbracoNode = cmsDataType.UmbracoNode.ParentUmbracoNode;

                // ParentContainerId is set only when the parent node is a data type container;
                // otherwise it stays unset.
                if (parentForeignKeyUmbracoNode.NodeObjectType == Core.UmbracoNodeObjectTypeIds.DataTypeContainer)
                {
                    dataType.ParentContainerId = parentForeignKeyUmbracoNode.UniqueId;
                }

                return dataType;
            }
            return null;
        }

        public override System.Collections.Generic.List<SystemItem> AvailableItems(ItemIdentifier itemId)
        {
            // A non-null id asks for an item's children, and data types have none, so only the
            // root request (a null id) lists anything.
            if (itemId != null)
            {
                return new List<SystemItem>();
            }

            ISession session = GetCurrentSession();
            IEnumerable<CmsDataType> allDataTypes = DataTypeHelper.GetAllDataTypes(session);
            var list = new List<SystemItem>();

            foreach (CmsDataType cmsDataType in allDataTypes)
            {
                // Each entry's id is built from the node's UniqueId in the same form RetrieveItem
                // produces, so the ids listed here can be passed straight back to it.
                var systemItem = new SystemItem
                    {
                        Name = cmsDataType.UmbracoNode.Text,
                        ItemId = ExecutionContext.CreateId(cmsDataType.UmbracoNode.UniqueId.ToString(), ItemProviderIds.dataTypeItemProviderGuid),
                        Description = "Datatype",
                        Icon = "icon-autofill",
                        HasChildren = false
                    };
                list.Add(systemItem);
            }

            return list;
        }
    }
}
