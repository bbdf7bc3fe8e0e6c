/*
 * Reads and writes languages through the current NHibernate session using DictionaryHelper,
 * identifying each language by its culture ISO code. AvailableItems lists every language that has
 * a code. PersistItem creates or updates the language that matches the item's culture alias.
 * RetrieveItem loads a single language by its code. Display names are not stored data; they come
 * from the .NET CultureInfo English name for the code.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;
using Umbraco.Courier.ItemProviders;
using NHibernate;
using Umbraco.Courier.Core;
using Umbraco.Courier.Persistence.V6.NHibernate.Helpers;

#endregion

namespace Umbraco.Courier.Persistence.V6.NHibernate.Persisters
{
    [ItemCrud(typeof(Language), typeof(NHibernateProvider))]
    public class LanguageItem : NHibernateItemCrud<Language>
    {
        // Deleting is not offered for this item type (as for the other persisters); nothing in the program calls it.
        public override bool DeleteItem(ItemIdentifier itemId)
        {
            throw new NotImplementedException();
        }

        public override List<SystemItem> AvailableItems(ItemIdentifier itemId)
        {
            var session = GetCurrentSession();
            var items = new List<SystemItem>();

            var languages = DictionaryHelper.GetAllLanguages(session);
            // Languages without an ISO code are left out, because the code is both the identifier
            // and the input for the display name. A code that .NET does not recognise makes
            // GetCultureInfo throw CultureNotFoundException.
            foreach (var language in languages.Where(x => !String.IsNullOrEmpty(x.LanguageIsocode)))
            {
                // A language with the code "en-US", for example, is listed as "English (United
                // States)", and its identifier pairs "en-US" with
                // ProviderIDCollection.languageItemProviderGuid.
                var systemItem = new SystemItem
                {
                    Name = CultureInfo.GetCultureInfo(language.LanguageIsocode).EnglishName,
                    Description = "Language setting",
                    HasChildren = false,
                    Icon = "icon-flag-alt",
                    ItemId = ExecutionContext.CreateId(language.LanguageIsocode, ProviderIDCollection.languageItemProviderGuid)
                };
                items.Add(systemItem);
            }
            return items;
        }

        public override Language PersistItem(Language item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (item.ItemId == null)
            {
                item.ItemId = ExecutionContext.CreateNewStringId(ItemProviderIds.languageItemProviderGuid);
            }

            var session = GetCurrentSession();
            // The lookup uses the culture alias, not the incoming ItemId, so a language with the
            // same code is updated rather than created a second time.
            var Language = DictionaryHelper.GetLanguage(item.CultureAlias, session);

            // Both branches set ItemId.Id to the culture alias, replacing any freshly generated
            // id, so a later RetrieveItem with that identifier finds the language.
            if (Language == null)
            {
                Language = DictionaryHelper.Create(item, session);
                session.Save(Language);
                item.ItemId.Id = item.CultureAlias;
            }
            else
            {
                Language = DictionaryHelper.Update(Language, item, session);
                session.Update(Language);
                item.ItemId.Id = item.CultureAlias;
            }

            // update name only to get updated one from API
            item.Name = CultureInfo.GetCultureInfo(Language.LanguageIsocode).EnglishName;

            return item;
        }

        public override Language RetrieveItem(ItemIdentifier itemId)
        {
            var session = GetCurrentSession();
            // The identifier's Id is the culture ISO code, the same value that PersistItem and
            // AvailableItems put there.
            var key = itemId.Id;

            var result = DictionaryHelper.GetLanguage(key,session);

            if (result == null)
            {
                return null;
            }

            // Only the name, culture alias and identifier are filled in. The identifier is rebuilt
            // from the stored code instead of reusing the itemId that was passed in.
            return new Language
                {
                    Name = CultureInfo.GetCultureInfo(result.LanguageIsocode).EnglishName,
                    CultureAlias = result.LanguageIsocode,
                    ItemId = ExecutionContext.CreateId(result.LanguageIsocode, ProviderIDCollection.languageItemProviderGuid)
                };
        }
    }
}
