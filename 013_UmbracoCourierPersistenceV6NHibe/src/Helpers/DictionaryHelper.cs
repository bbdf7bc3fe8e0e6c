using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using Umbraco.Core;
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
	/// <summary>
	/// Data access for dictionary items, their per-language translations and languages, with
	/// lookups cached in the execution context so they last for one deployment run.
	/// </summary>
	public class DictionaryHelper : DataHelperBase
	{
        internal static Guid? DictionaryRoot
        {
            // Parent value given to items that sit at the top of the dictionary tree: null when
            // UmbracoCompatibilityHelper.UsesNullDictionaryRoot is set, otherwise this fixed Guid.
            // Top-level reads and new items both depend on it.
            get { return UmbracoCompatibilityHelper.UsesNullDictionaryRoot ? null as Guid? : new Guid("41C7638D-F529-4BFF-853E-59A0C2FB1BDE"); }
        }	

		public DictionaryHelper(ExecutionContext executionContext)
			: base(executionContext)
		{ }

		/// <summary>
		/// Creates a new CmsDictionary with the given key, placed under the parent key if it exists.
		/// </summary>
		/// <param name="key">The key of the new dictionary item.</param>
		/// <param name="parentKey">The key of the parent dictionary item.</param>
		/// <param name="session">The session to use for the operations.</param>
		/// <returns>The created CmsDictionary with definition members populated.</returns>
		public CmsDictionary Create(string key, string parentKey, ISession session)
		{
			if (session == null) throw new ArgumentNullException("session");
			if (string.IsNullOrWhiteSpace(key)) throw new ArgumentException("Value cannot be null or whitespace.", "key");

			var target = new CmsDictionary();
			// The key may be cached from an earlier lookup; dropping it makes the next Get query
			// the database again rather than resolve a stale primary key.
			if (DictionaryIdCache.ContainsKey(key))
			{
				DictionaryIdCache.Remove(key);
			}
			target.Key = key;
			// The Guid is newly generated on every call, so two Create calls with the same key
			// yield items with different Ids.
			target.Id = Guid.NewGuid();
			// Starts at the root; it stays there when parentKey is empty or names no existing
			// item.
			target.Parent = DictionaryRoot;

			if (!string.IsNullOrEmpty(parentKey))
			{
				var parentDictionaryItem = Get(parentKey, session);
				if (parentDictionaryItem != null)
				{
					target.Parent = parentDictionaryItem.Id;
				}
			}
			// Only builds the object; nothing here saves it to the session.
			return target;
		}

		/// <summary>
		/// Gets the CmsDictionary matching a specific Key.
		/// </summary>
		/// <param name="key">The key to search by.</param>
		/// <param name="session">The session to use.</param>
		/// <returns>The CmsDictionary with the matching key.</returns>
		public CmsDictionary Get(string key, ISession session)
		{
			if (session == null) throw new ArgumentNullException("session");
			// Null, empty or whitespace keys return null without touching the session or the
			// cache.
			if (key.IsNullOrWhiteSpace()) return null;
			if (!DictionaryIdCache.ContainsKey(key))
			{
				var target =
					session.CreateQuery(
						"from CmsDictionary c where c.Key = :key")
						.SetParameter("key", key)
						.SetMaxResults(1).List<CmsDictionary>().FirstOrDefault
						();
				// Misses are not cached, so each lookup of an absent key queries again.
				if (target == null) return null;
				// Caches the primary key rather than the entity, so each call loads the row
				// through the current session.
				DictionaryIdCache[key] = target.Pk;
				return target;
			}
			// If the cached row has since been deleted, session.Get returns null here.
			return session.Get<CmsDictionary>(DictionaryIdCache[key]);
		}

		/// <summary>
		/// Gets the CmsDictionary matching a specific Id.
		/// </summary>
		/// <param name="key">The Id to search by.</param>
		/// <param name="session">The session to use.</param>
		/// <returns>The CmsDictionary with the matching Id.</returns>
		public CmsDictionary Get(Guid key, ISession session)
		{
			// Unlike the string overload, session is not checked for null and Guid.Empty is not
			// rejected.
			if (!DictionaryKeyCache.ContainsKey(key))
			{
				var target =
					session.CreateCriteria<CmsDictionary>()
					       .Add(Restrictions.Eq("Id", key))
					       .SetMaxResults(1)
					       .UniqueResult<CmsDictionary>();
				if (target == null) return null;
				DictionaryKeyCache[key] = target.Pk;
				return target;
			}
			else
			{
				return session.Get<CmsDictionary>(DictionaryKeyCache[key]);
			}
		}

		/// <summary>
		/// Gets the topmost items - children of the "root" directory.
		/// </summary>
		/// <param name="session">The session to use.</param>
		/// <returns>List of dictionary items.</returns>
		public IList<CmsDictionary> GetTopMostItems(ISession session)
		{
			return GetChildItems(DictionaryRoot, session);
		}

		/// <summary>
		/// Gets the child items of a specific key.
		/// </summary>
		/// <param name="key">The key to check for.</param>
		/// <param name="session">The session to use.</param>
		/// <returns>Child items of the key.</returns>
		public IList<CmsDictionary> GetChildItems(string key, ISession session)
		{
			var item = Get(key, session);
			if (item == null)
			{
				// An unknown key gives an empty list rather than null, matching the query
				// overloads.
				return new List<CmsDictionary>();
			}

			return GetChildItems(item.Id, session);
		}

		/// <summary>
		/// Gets the child items of a specific parent id.
		/// </summary>
		/// <param name="id">The parent id to check for.</param>
		/// <param name="session">The session to use.</param>
		/// <returns>Child items of the parent.</returns>
		public IList<CmsDictionary> GetChildItems(Guid id, ISession session)
		{
			// The cast selects the nullable overload; a Guid always has a value, so this never
			// matches parentless items.
			return GetChildItems((Guid?) id, session);
		}

		/// <summary>
		/// Gets the child items of a specific parent id.
		/// </summary>
		/// <param name="id">The parent id to check for, or null for items without a parent.</param>
		/// <param name="session">The session to use.</param>
		/// <returns>Child items of the parent.</returns>
		public IList<CmsDictionary> GetChildItems(Guid? id, ISession session)
		{
			if (session == null) throw new ArgumentNullException("session");
			var critera = session.CreateCriteria<CmsDictionary>();
			// A null id matches items whose Parent is null, which is the root only when
			// DictionaryRoot is null.
			if(id.HasValue)
				critera = critera.Add(Restrictions.Eq("Parent", id));
			else
				critera = critera.Add(Restrictions.IsNull("Parent"));
			return critera.List<CmsDictionary>();
		}

		public bool HasChildren(Guid id, ISession session)
		{
			return HasChildren((Guid?) id, session);
		}

		public bool HasChildren(Guid? id, ISession session)
		{
			if (session == null) throw new ArgumentNullException("session");
			var critera = session.CreateCriteria<CmsDictionary>()
				.SetProjection(Projections.Count("Id"));
			if (id.HasValue)
				critera.Add(Restrictions.Eq("Parent", id));
			else
				critera.Add(Restrictions.IsNull("Parent"));

			// Counts every matching item; one is enough for a true result.
			var count = critera.UniqueResult<int>();
			return count > 0;
		}

		/// <summary>
		/// Gets the matching translation for a key and language pair.
		/// </summary>
		/// <param name="dictionaryItem">The dictionary item to search for.</param>
		/// <param name="language">The language to use for the search.</param>
		/// <param name="session">The session to use.</param>
		/// <returns>A matching CmsLanguageText object.</returns>
		public CmsLanguageText GetTranslation(CmsDictionary dictionaryItem, UmbracoLanguage language, ISession session)
		{
			if (dictionaryItem == null) throw new ArgumentNullException("dictionaryItem");
			if (language == null) throw new ArgumentNullException("language");
			if (session == null) throw new ArgumentNullException("session");

			var target = session.CreateCriteria<CmsLanguageText>()
				.Add(Restrictions.Eq("UniqueId", dictionaryItem.Id))
				.Add(Restrictions.Eq("LanguageId", (int) language.Id))
				.SetMaxResults(1)
				.UniqueResult<CmsLanguageText>();
			return target;
		}

		/// <summary>
		/// Gets a matching language definition based on the ISO code.
		/// </summary>
		/// <param name="culture">The language to search with.</param>
		/// <param name="session">The session to operate on.</param>
		/// <returns>A matching UmbracoLanguage.</returns>
		public UmbracoLanguage GetLanguage(string culture, ISession session)
		{
			if (session == null) throw new ArgumentNullException("session");

			// Blank cultures return null without querying.
			if (culture.IsNullOrWhiteSpace()) return null;
			if (!LanguageIdCache.ContainsKey(culture))
			{
				var target =
					session.CreateCriteria<UmbracoLanguage>()
					       .Add(Restrictions.Eq("LanguageIsocode", culture))
					       .SetMaxResults(1)
					       .UniqueResult<UmbracoLanguage>();
				if (target == null) return null;
				// Caches the language Id keyed by the ISO code, which Create and Update clear.
				LanguageIdCache[culture] = target.Id;
				return target;
			}
			else
			{
				return session.Get<UmbracoLanguage>(LanguageIdCache[culture]);
			}
		}

		/// <summary>
		/// Gets a matching language definition based on the Id.
		/// </summary>
		/// <param name="id">The language id to search with.</param>
		/// <param name="session">The session to operate on.</param>
		/// <returns>A matching UmbracoLanguage.</returns>
		public UmbracoLanguage GetLanguage(short id, ISession session)
		{
			if (session == null) throw new ArgumentNullException("session");
			// Id 0 is treated as no language and returns null without a query.
			if (id == 0) return null;

			return session.Get<UmbracoLanguage>(id);
		}

		/// <summary>
		/// Creates a new UmbracoLanguage based on the language definition.
		/// </summary>
		/// <param name="language">The source of the definition for the language.</param>
		/// <param name="session">The session to use for the operations.</param>
		/// <returns>The created UmbracoLanguage with definition members populated.</returns>
		public UmbracoLanguage Create(Language language, ISession session)
		{
			if (language == null) throw new ArgumentNullException("language");
			if (session == null) throw new ArgumentNullException("session");

			var target = new UmbracoLanguage();
			// Drops the cached entry for this culture so later GetLanguage calls query again.
			if (LanguageIdCache.ContainsKey(language.CultureAlias))
			{
				LanguageIdCache.Remove(language.CultureAlias);
			}
			// Update fills the fields; the object is returned unsaved.
			return Update(target, language, session);
		}

		/// <summary>
		/// Updates an existing UmbracoLanguage.
		/// </summary>
		/// <param name="target">The existing UmbracoLanguage object to update, usually populated by the Get method.</param>
		/// <param name="source">The Language object containing a definition of how the existing UmbracoLanguage should be updated.</param>
		/// <param name="session">The session to use for the operations.</param>
		/// <returns>The updated UmbracoLanguage object.</returns>
		public UmbracoLanguage Update(UmbracoLanguage target, Language source, ISession session)
		{
			if (target == null) throw new ArgumentNullException("target");
			if (source == null) throw new ArgumentNullException("source");
			if (session == null) throw new ArgumentNullException("session");
			target.LanguageIsocode = source.CultureAlias;
			// The culture name is set to the same alias as the ISO code.
			target.LanguageCultureName = source.CultureAlias;
			// Clears the cache entry for the new ISO code; an entry under the previous code, if it
			// changed, is left in place.
			if (LanguageIdCache.ContainsKey(target.LanguageIsocode))
			{
				LanguageIdCache.Remove(target.LanguageIsocode);
			}

			return target;
		}

		/// <summary>
		/// Gets all the installed UmbracoLanguages.
		/// </summary>
		/// <param name="session">The session to use.</param>
		/// <returns>A list of UmbracoLanguages currently existing.</returns>
		public IList<UmbracoLanguage> GetAllLanguages(ISession session)
		{
			if (session == null) throw new ArgumentNullException("session");
			return session.CreateCriteria<UmbracoLanguage>().List<UmbracoLanguage>();
		}

		/// <summary>
		/// Sets a matching dictionary value for the dictionary item, language pair.
		/// </summary>
		/// <param name="dictionaryItem">The dictionary item to set the value for.</param>
		/// <param name="language">The language for the value.</param>
		/// <param name="value">The value to save.</param>
		/// <param name="session">The session to use.</param>
		public void SetValue(CmsDictionary dictionaryItem, UmbracoLanguage language, string value, ISession session)
		{
			if (dictionaryItem == null) throw new ArgumentNullException("dictionaryItem");
			if (language == null) throw new ArgumentNullException("language");
			if (session == null) throw new ArgumentNullException("session");

			var target = GetTranslation(dictionaryItem, language, session);
			// Creates a translation row when none exists for this item and language, otherwise
			// overwrites its value, so there is at most one row per pair from this method.
			if (target == null)
			{
				target = new CmsLanguageText { LanguageId = language.Id, UniqueId = dictionaryItem.Id, Value = value };
				session.Save(target);
			}
			else
			{
				target.Value = value;
				session.Update(target);
			}
		}

		/// <summary>
		/// Gets all translations for a given dictionary item key.
		/// </summary>
		/// <param name="guid">The dictionary item key to search with.</param>
		/// <param name="session">The session to use.</param>
		/// <returns>A list of translations for this key.</returns>
		public IList<CmsLanguageText> Translations(Guid guid, ISession session)
		{
			if (session == null) throw new ArgumentNullException("session");

			// Guid.Empty returns an empty list without querying.
			if (guid == Guid.Empty) return new List<CmsLanguageText>();
			var target =
				session.CreateCriteria<CmsLanguageText>().Add(Restrictions.Eq("UniqueId", guid)).List<CmsLanguageText>();

			return target;
		}

        private Dictionary<string, short> LanguageIdCache
        {
            // Each cache is stored in ExecutionContext.ContextCache under the class name plus a
            // suffix, so every DictionaryHelper in the same context shares it.
            get { return (Dictionary<string, short>) ExecutionContext.ContextCache.GetOrAdd(typeof (DictionaryHelper).Name + "LanguageIdCache", x => new Dictionary<string, short>()); }
        }

        private Dictionary<string, int> DictionaryIdCache
        {
            get { return (Dictionary<string, int>) ExecutionContext.ContextCache.GetOrAdd(typeof (DictionaryHelper).Name + "DictionaryIdCache", x => new Dictionary<string, int>()); }
        }
        private Dictionary<Guid, int> DictionaryKeyCache
        {
            get { return (Dictionary<Guid, int>) ExecutionContext.ContextCache.GetOrAdd(typeof(DictionaryHelper).Name + "DictionaryKeyCache", x => new Dictionary<Guid, int>()); }
        }
	}
}
