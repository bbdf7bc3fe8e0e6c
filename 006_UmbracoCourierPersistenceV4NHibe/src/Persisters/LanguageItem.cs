/*
 * Lists every language from DictionaryHelper as flat, childless SystemItem entries. The itemId
 * argument is never read, so each call returns the same full list.
 */
using System.Collections.Generic;
using System.Web;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Utility;
using Umbraco.Courier.Providers.RevisionProviders;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.RepositoryProviders;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.Interfaces;
using Umbraco.Courier.Persistence.V4.NHibernate.Helpers;
using Umbraco.Courier.Persistence.V4.NHibernate.EntityClasses;
using System.Globalization;

namespace Umbraco.Courier.Persistence.V4.NHibernate.Persisters
{
    [ItemCrud(typeof(Language), typeof(NHibernateProvider))]
    public class LanguageItem : ItemCrud
    {

        public override List<SystemItem> AvailableItems<T>(ItemIdentifier itemId)
        {
            var session = NHibernateProvider.GetCurrentSession();
            List<SystemItem> result = new List<SystemItem>();
            List<UmbracoLanguage> langs = DictionaryHelper.AllLanguages(session);

            foreach (UmbracoLanguage lang in langs)
            {
                SystemItem lsys = new SystemItem();
                // The display name comes from the .NET culture data: an ISO code of "en-US" gives
                // "English (United States)". A code .NET does not recognize makes GetCultureInfo
                // throw CultureNotFoundException.
                lsys.Name = CultureInfo.GetCultureInfo(lang.LanguageIsocode).EnglishName;
                lsys.Description = "Language setting";
                lsys.HasChildren = false;
                // The identifier is built from the culture name, not from the ISO code used for
                // the display name.
                lsys.ItemId = new ItemIdentifier(lang.LanguageCultureName, ProviderIDCollection.languageItemProviderGuid);
                result.Add(lsys);
            }

            return result;
        }
    }
}
