namespace Umbraco.Courier.Persistence.V4.NHibernate.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EntityClasses;
    using global::NHibernate;
    using global::NHibernate.Criterion;

    /// <summary>
    /// The dictionary helper.
    /// </summary>
    public class DictionaryHelper
    {
        /// <summary>
        /// Creates a dictionary item
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="parentKey">The parent.</param>
        /// <param name="session">The session.</param>
        /// <returns>a dictionary item based on the params given</returns>
        public static CmsDictionary Create(string key, string parentKey, global::NHibernate.ISession session)
        {
            // Create only builds the entity and never saves it, so the caller must save it with
            // the session.
            var dictionaryItem = new CmsDictionary();
            dictionaryItem.Key = key;
            dictionaryItem.Id = Guid.NewGuid();
            // Default to the dictionary root so an item with no parent key, or a parent key that
            // isn't found, becomes a top-level entry instead of an orphan.
            dictionaryItem.Parent = DictionaryRoot;
            if (!string.IsNullOrEmpty(parentKey))
            {
                var parentItem = Get(parentKey, session);
                if (parentItem != null)
                {
                    // The parent link holds the parent's Guid Id, not its key, so that the
                    // Eq("Parent", id) criteria in GetChildItems and HasChildren match it.
                    dictionaryItem.Parent = parentItem.Id;
                }
            }

            return dictionaryItem;
        }

        /// <summary>
        /// Gets the specified dictionary item by key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="session">The session.</param>
        /// <returns>a dictionary item</returns>
        public static CmsDictionary Get(string key, ISession session)
        {
            // Keys are not checked for uniqueness here; if several rows share a key, the first one
            // the query returns is used, and null is returned when none match.
            var dictItems =
                session.CreateQuery("from CmsDictionary c where c.Key = :key").SetParameter("key", key).List
                    <CmsDictionary>();

            var result = dictItems.FirstOrDefault();

            return result;
        }

        /// <summary>
        /// The guid of the top most element in the dictionary
        /// </summary>
        internal static Guid DictionaryRoot = new Guid("41C7638D-F529-4BFF-853E-59A0C2FB1BDE");

        /// <summary>
        /// Gets dictionary items immediately under the root
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns>a list of dictionary items</returns>
        public static List<CmsDictionary> GetTopMostItems(ISession session)
        {
            return GetChildItems(DictionaryRoot, session);
        }

        /// <summary>
        /// Gets the child items.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="session">The session.</param>
        /// <returns>a list of dictionary items</returns>
        public static List<CmsDictionary> GetChildItems(string key, ISession session)
        {
            // An unknown key gives an empty list rather than null, so callers can loop over the
            // result without checking.
            var dictItem = Get(key, session);
            if (dictItem == null)
            {
                return new List<CmsDictionary>();
            }

            return GetChildItems(dictItem.Id, session);
        }

        /// <summary>
        /// Gets the child items.
        /// </summary>
        /// <param name="id">The id of the parent.</param>
        /// <param name="session">The session.</param>
        /// <returns>a list of dictionary items</returns>
        public static List<CmsDictionary> GetChildItems(Guid id, ISession session)
        {
            var childItems =
                session.CreateCriteria<CmsDictionary>().Add(Restrictions.Eq("Parent", id)).List
                    <CmsDictionary>().ToList();
            return childItems;
        }

        /// <summary>
        /// Determines whether the dictionary item with the specified guid has children
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="session">The session.</param>
        /// <returns>whether the item has children</returns>
        public static bool HasChildren(Guid id, ISession session)
        {
            var crit =
                 session.CreateCriteria<CmsDictionary>().SetProjection(
                     Projections.Count("Id")).Add(Restrictions.Eq("Parent", id));
            // The count projection returns a single scalar, so UniqueResult is used, and zero rows
            // gives a count of 0 rather than null.
            var countResult = crit.UniqueResult<int>();

            return countResult > 0;
        }

        /// <summary>
        /// Get a dictionary item's translation.
        /// </summary>
        /// <param name="dictionaryItem">The dictionary item.</param>
        /// <param name="language">The language.</param>
        /// <param name="session">The session.</param>
        /// <returns>a languageText record</returns>
        public static CmsLanguageText GetTranslation(CmsDictionary dictionaryItem, UmbracoLanguage language, ISession session)
        {
            // A translation is identified by the pair of item Guid and language id; the cast to
            // int matches the type of the LanguageId column in the criteria.
            var transResult =
                session.CreateCriteria<CmsLanguageText>().Add(Restrictions.Eq("UniqueId", dictionaryItem.Id)).Add(
                    Restrictions.Eq("LanguageId", (int)language.Id)).List<CmsLanguageText>();
            var result = transResult.FirstOrDefault();
            return result;
        }

        /// <summary>
        /// Gets the language.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <param name="session">The session.</param>
        /// <returns>a language</returns>
        public static UmbracoLanguage Language(string culture, ISession session)
        {
            var languageResult = session.CreateCriteria<UmbracoLanguage>().Add(
                Restrictions.Eq("LanguageIsocode", culture)).List<UmbracoLanguage>();
            // Null when no language has this ISO code; callers passing the result on to
            // GetTranslation or SetValue would then dereference null.
            var language = languageResult.FirstOrDefault();
            return language;
        }

        /// <summary>
        /// Gets all languages.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns>a list of langauges</returns>
        public static List<UmbracoLanguage> AllLanguages(ISession session)
        {
            var languageResult = session.CreateCriteria<UmbracoLanguage>();
            var items = languageResult.List<UmbracoLanguage>().ToList();
            return items;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="dictionaryItem">The dictionary item.</param>
        /// <param name="language">The language.</param>
        /// <param name="value">The value.</param>
        /// <param name="session">The session.</param>
        public static void SetValue(CmsDictionary dictionaryItem, UmbracoLanguage language, string value, ISession session)
        {
            // Upsert: saves a new row when no translation exists for this item and language, and
            // otherwise updates the value of the existing row.
            var translation = GetTranslation(dictionaryItem, language, session);
            if (translation == null)
            {
                translation = new CmsLanguageText();
                translation.LanguageId = language.Id;
                translation.UniqueId = dictionaryItem.Id;
                translation.Value = value;
                session.Save(translation);
            }
            else
            {
                translation.Value = value;
                session.Update(translation);
            }
        }


        /// <summary>
        /// Gets the translations.
        /// </summary>
        /// <param name="guid">The item's guid.</param>
        /// <param name="session">The session.</param>
        /// <returns>a list of translations for the guid given</returns>
        public static IList<CmsLanguageText> Translations(Guid guid, ISession session)
        {
            // Every language's text for the item, found by its Guid; an empty list when there are
            // none.
            var transResult =
                  session.CreateCriteria<CmsLanguageText>().Add(Restrictions.Eq("UniqueId", guid)).List<CmsLanguageText>();
            return transResult;
        }
    }
}
