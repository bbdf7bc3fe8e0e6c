/*
 * Reads and writes dictionary items, which are keyed entries with per-language translations,
 * through the current NHibernate session, with DictionaryHelper doing the queries. AvailableItems
 * lists the top-level entries, or the children of a given key, for browsing. PersistItem finds an
 * entry by key or creates it, then writes each translation whose culture matches a known language.
 * RetrieveItem rebuilds an item from the stored entry, its parent's key and its non-empty
 * translations. Items are identified by their dictionary key, not by the numeric primary key.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.ItemProviders;
using NHibernate;
using Umbraco.Courier.Core;
using Umbraco.Core;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;

#endregion

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    [ItemCrud(typeof(DictionaryItem), typeof(NHibernateProvider))]
    public class DictionaryItemItem : NHibernateItemCrud<DictionaryItem>
    {
        // Deleting is not offered for this item type (as for the other persisters); nothing in the program calls it.
        public override bool DeleteItem(ItemIdentifier itemId)
        {
            throw new NotImplementedException();
        }

        public override List<SystemItem> AvailableItems(ItemIdentifier itemId)
        {
            var items = new List<SystemItem>();
            var session = GetCurrentSession();
            // A null identifier means browse from the top. Otherwise itemId.Id is taken as a
            // parent key and only that entry's children are returned.
            var topMost = itemId != null ? DictionaryHelper.GetChildItems(itemId.Id, session) : DictionaryHelper.GetTopMostItems(session);

            foreach (var languageItemsBase in topMost)
            {
                // The entry's key serves as the name, as the description suffix and as the
                // identifier, so a browsed item can be passed straight back to AvailableItems or
                // RetrieveItem.
                var systemItem = new SystemItem
                {
                    Name = languageItemsBase.Key,
                    Description = "Dictionary item #" + languageItemsBase.Key,
                    Icon = "settingLanguage.gif",
                    ItemId = ExecutionContext.CreateId(languageItemsBase.Key, ItemProviderIds.dictionaryItemProviderGuid),
                    HasChildren = DictionaryHelper.HasChildren(languageItemsBase.Id, session)
                }; //If we have children make sure we let Core know
                items.Add(systemItem);
            }

            return items;
        }

        public override DictionaryItem PersistItem(DictionaryItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // A missing identifier gets a new one from the execution context. Its Id is
            // overwritten with the stored entry's key further down, once the entry has been found
            // or created.
            if (item.ItemId == null)
            {
                item.ItemId = ExecutionContext.CreateNewStringId(ItemProviderIds.dictionaryItemProviderGuid);
            }

            var session = GetCurrentSession();

            // A blank key skips the lookup entirely. For example, an Id of "" or "  " always goes
            // to the create branch.
            CmsDictionary dictionaryItem = String.IsNullOrWhiteSpace(item.ItemId.Id) ? null : DictionaryHelper.Get(item.ItemId.Id, session);

            // Both branches handle Parent the same way. It becomes an empty string when the stored
            // entry has no parent or hangs directly under DictionaryHelper.DictionaryRoot. Both
            // branches then copy Pk and Key from the stored entry back into the item.
            if (dictionaryItem == null)
            {
                // The new entry is built from the item's name and parent key and saved
                // immediately. This puts it in the session before its Pk and Key are copied back
                // and translations are attached to it.
                dictionaryItem = DictionaryHelper.Create(item.Name, item.Parent, session);
                session.Save(dictionaryItem);

                //update the item it's self
                item.Parent = !dictionaryItem.Parent.HasValue || dictionaryItem.Parent == DictionaryHelper.DictionaryRoot ? String.Empty : item.Parent;
                item.Id = dictionaryItem.Pk;
                item.ItemId.Id = dictionaryItem.Key;
            }
            else
            {
                //update the item it's self
                item.Parent = !dictionaryItem.Parent.HasValue || dictionaryItem.Parent == DictionaryHelper.DictionaryRoot ? String.Empty : item.Parent;
                item.Id = dictionaryItem.Pk;
                item.ItemId.Id = dictionaryItem.Key;
            }


            // Translations are matched to languages by culture alias. A translation whose alias
            // has no matching language is skipped with no error or log entry.
            foreach (var translation in item.Translations)
            {

                var lang = DictionaryHelper.GetLanguage(translation.CultureAlias, session);

                if (lang != null)
                {
                    DictionaryHelper.SetValue(dictionaryItem, lang, translation.Value, session);
                }

            }

            return item;
        }

        public override DictionaryItem RetrieveItem(ItemIdentifier itemId)
        {
            var session = GetCurrentSession();

            // The identifier's Id is the dictionary key, not the primary key. itemId is
            // dereferenced directly, so it must not be null.
            var key = itemId.Id;

            var result = DictionaryHelper.Get(key, session);

            if (result == null)
            {
                return null;
            }

            var retVal = new DictionaryItem
                             {
                                 ItemId = itemId,
                                 Name = result.Key,
                                 Id = result.Pk,
                             };
            // Parent stays unset when the entry sits under DictionaryHelper.DictionaryRoot or has
            // no parent. Otherwise the parent entry is loaded by its numeric id to obtain its key.
            if (result.Parent != DictionaryHelper.DictionaryRoot)
            {

                if (result.Parent.HasValue)
                {
                    var parent = DictionaryHelper.Get(result.Parent.Value, session);

                    // A dangling parent reference only produces a warning. The item is still
                    // returned, with Parent left unset.
                    if (parent == null)
                    {
                        Core.Logging.CourierLogHelper.Warn<DictionaryItem>(
                            "No Parent dictioanry item found for ID {0}, parent for item {1} will be set to null", () => result.Parent.Value, () => key);
                    }
                    else
                    {
                        retVal.Parent = parent.Key;
                    }
                }
            }

            // All languages are loaded once and then matched in memory for each translation row.
            var languages = DictionaryHelper.GetAllLanguages(session);

            foreach (var translations in DictionaryHelper.Translations(result.Id, session))
            {
                // Empty translation values are dropped, as are rows whose language id matches no
                // loaded language.
                if (!String.IsNullOrEmpty(translations.Value))
                {
                    var language = languages.FirstOrDefault(x => x.Id == (short)translations.LanguageId);
                    if (language != null)
                    {
                        // Each translation carries the language's ISO code, not its id, so
                        // PersistItem can resolve it again through GetLanguage by alias.
                        var translation = new Translation
                                              {
                                                  Value = translations.Value,
                                                  CultureAlias = language.LanguageIsocode
                                              };
                        retVal.Translations.Add(translation);
                    }
                }
            }

            return retVal;
        }
    }
}
