/*
 * Saves data types through the current NHibernate session and lists them for browsing. PersistItem
 * finds the CmsDataType by unique id and updates its editor id and database type, or creates one.
 * It then brings the stored prevalues in line with the incoming list and sets NeedsCommit on the
 * registered provider. AvailableItems lists only one level of data type nodes, keyed by unique id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V4.NHibernate.Helpers;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;
using NHibernate;
namespace Umbraco.Courier.Persistence.V4.NHibernate.Persisters
{
    [ItemCrudAttribute(typeof(DataType), typeof(NHibernateProvider))]
	public class DataTypeItem : ItemCrud
	{
		public override T PersistItem<T>(T item)
		{
			// item must be a DataType; any other type leaves input null, and the next line throws.
			DataType input = (object)item as DataType;
			ISession currentSession = NHibernateProvider.GetCurrentSession();
			CmsDataType datatype = DataTypeHelper.Get(input.UniqueID, currentSession);

			if (datatype != null)
			{
				datatype.ControlId = input.DataEditorId;
				datatype.DbType = input.DataBaseDataType;
				currentSession.SaveOrUpdate(datatype);
			}
			else
			{
				datatype = DataTypeHelper.Create(input, currentSession);
				currentSession.Save(datatype);
			}

            IList<CmsDataTypePreValue> prevalues = DataTypeHelper.GetPrevalues(datatype.UmbracoNode.Id, currentSession);
			List<DataTypePrevalue> itemprevalues = input.Prevalues;
            // With differing counts, rows are matched by Value. E.g. stored {a,b}, incoming
            // {a,c,d}: a keeps its row, with its sort order updated if changed; c and d are
            // inserted; the re-read then finds b with no match and deletes it.
            if (prevalues.Count != itemprevalues.Count)
            {
                foreach (DataTypePrevalue p in input.Prevalues)
                {
                    CmsDataTypePreValue value = prevalues.Where(x => x.Value == p.Value).FirstOrDefault();
                    if (value == null)
                    {
                        CmsDataTypePreValue c = new CmsDataTypePreValue();
                        c.Value = p.Value;
                        c.DatatypeNodeId = datatype.UmbracoNode.Id;
                        c.Sortorder = p.SortOrder;
                        c.Alias = p.Alias;
                        currentSession.Save(c);
                    }
                    else
                    {
                        if (value.Sortorder != p.SortOrder)
                        {
                            value.Sortorder = p.SortOrder;
                            currentSession.Update(value);
                        }
                    }
                }

                //Re retrieve the prevalues, this will help us to work out what were the new ones and delete the old ones
                prevalues = DataTypeHelper.GetPrevalues(datatype.UmbracoNode.Id, currentSession);

                foreach (CmsDataTypePreValue pv in prevalues)
                {
                    DataTypePrevalue p = input.Prevalues.Where(x=>x.Value == pv.Value).FirstOrDefault();
                    if (p == null)
                    {
                        currentSession.Delete(pv);
                    }
                }
            }
            else
            {
                // With equal counts, rows are paired by position in the order GetPrevalues returns
                // and only Value is overwritten; e.g. stored {a,b} and incoming {b,a} rewrites
                // both rows, while sort order and alias stay as stored.
                for (int i = 0; i < prevalues.Count; i++)
                {
                    CmsDataTypePreValue p = prevalues[i];
                    DataTypePrevalue dp = itemprevalues[i];
                    if (p.Value != dp.Value)
                    {
                        p.Value = dp.Value;
                        currentSession.Update(p);
                    }
                }
            }
			// Flags the registered provider instead of committing here; the saves above stay in
			// the session's pending work.
			NHibernateProvider.Instance().NeedsCommit = true;
			return item;
		}
		public override List<SystemItem> AvailableItems<T>(ItemIdentifier itemId)
		{
            //if the itemID is not null, return empty... we don't support recursive datatypes (since this should never be the case)
            if (itemId != null)
                return new List<SystemItem>();
		   
            ISession currentSession = NHibernateProvider.GetCurrentSession();

            // Children of Guid.Empty with the DataType object type form the list; each becomes a
            // SystemItem keyed by the node's unique id string.
            List<UmbracoNode> nodes = CmsNodeHelper.GetNodeChildren(Guid.Empty, NodeObjectTypes.DataType, currentSession);
            List<SystemItem> returnItems = new List<SystemItem>();
            foreach (UmbracoNode n in nodes)
            {
                SystemItem item = new SystemItem();
                item.Name = n.Text;
                item.ItemId = new ItemIdentifier(n.UniqueId.ToString(), ProviderIDCollection.dataTypeItemProviderGuid);
                item.Description = "Datatype";
                item.Icon = "settingDataType.gif";
                item.HasChildren = n.ChildUmbracoNodes.Count > 0;
                returnItems.Add(item);
            }
            return returnItems;
		}
	}
}
