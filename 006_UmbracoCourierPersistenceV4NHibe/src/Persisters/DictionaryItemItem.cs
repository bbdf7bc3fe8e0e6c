/*
 * Lists dictionary items one level at a time. With no itemId it returns the top-most entries;
 * otherwise it returns the children of the entry whose key is itemId.Id. Each entry is identified
 * by its Key, so a returned identifier can be passed back to expand the next level. HasChildren
 * needs a separate lookup for each entry.
 */
using System.Collections.Generic;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V4.NHibernate.Helpers;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;
using NHibernate;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Persisters
{
    [ItemCrudAttribute(typeof(DictionaryItem),typeof(NHibernateProvider))]
    public class DictionaryItemItem : ItemCrud
    {
        public override List<SystemItem> AvailableItems<T>(ItemIdentifier itemId)
        {
            List<SystemItem> returnItems = new List<SystemItem>();
            List<CmsDictionary> items;
            ISession currentSession = NHibernateProvider.GetCurrentSession();
            if (itemId != null)
            {
                // itemId.Id holds a dictionary key, the same value the ItemIdentifier below is
                // built from.
                items = DictionaryHelper.GetChildItems(itemId.Id, currentSession);
            }
            else
            {
                items = DictionaryHelper.GetTopMostItems(currentSession);
            }

            foreach (CmsDictionary item in items)
            {
                SystemItem s = new SystemItem();
                s.Name = item.Key;
                s.Description = "Dictionary item #" + item.Key;
                s.Icon = "settingLanguage.gif"; // Gotta have icon!
                s.ItemId = new ItemIdentifier(item.Key, ProviderIDCollection.dictionaryItemProviderGuid);
                s.HasChildren = DictionaryHelper.HasChildren(item.Id, currentSession);
                returnItems.Add(s);
            }
            return returnItems;
        }
    }
}
