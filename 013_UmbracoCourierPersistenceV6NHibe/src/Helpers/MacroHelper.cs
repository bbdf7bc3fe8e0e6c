/*
 * Maps Courier `Macro` items onto `CmsMacro` rows and their `CmsMacroProperty` rows through
 * NHibernate. Lookups by alias or Guid query the database on a miss, then record the primary key
 * in dictionaries kept in `ExecutionContext.ContextCache`; later lookups load by that key with
 * `session.Get`. The `GetPredictableGuid` overloads give each macro and property an id: an
 * existing unique id if set; otherwise, when `MacrosHaveUniqueIds` is true, one derived from the
 * aliases; otherwise `Guid.Empty`. `Create` maps and saves the macro, then `Update` syncs its
 * properties. Properties are matched by Guid or by alias, depending on that same flag.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.ItemProviders;
using Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    public class MacroHelper : DataHelperBase
    {
        public MacroHelper(Core.ExecutionContext executionContext) : base(executionContext)
        {
        }

        public CmsMacro Create(Macro macro, ISession session)
        {
            var newMacro = new CmsMacro();
            MapValues(newMacro, macro);
            // The macro is saved before `Update` so it is already persistent when the properties
            // that reference it are saved.
            session.Save(newMacro);
            Update(newMacro, macro, session);

            return newMacro;
        }

        public CmsMacro Get(string alias, ISession session)
        {
            // A null session throws, while a blank alias simply returns null.
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (string.IsNullOrWhiteSpace(alias))
            {
                return null;
            }

            // On a miss the database is queried. A macro that is not found is not cached, so
            // repeated lookups of a missing alias query again each time.
            if (!AliasToPkCache.ContainsKey(alias))
            {
                var macro = session.CreateCriteria<CmsMacro>()
                              .Add(Restrictions.Eq("MacroAlias", alias))
                              .SetMaxResults(1)
                              .UniqueResult<CmsMacro>();

                if (macro == null)
                {
                    return null;
                }

                // The key is the alias as given, compared with the dictionary's default ordinal,
                // case-sensitive comparer.
                AliasToPkCache[alias] = macro.Id;

                return macro;
            }

            // On a cache hit the row is loaded by primary key. If that row was deleted after
            // caching, `session.Get` returns null.
            return session.Get<CmsMacro>(AliasToPkCache[alias]);
        }

        public CmsMacro Get(ItemIdentifier id, ISession session)
        {
            if (id == null || string.IsNullOrWhiteSpace(id.Id))
            {
                return null;
            }
            Guid uniqueId;
            // When the flag is off, an id that looks like a Guid is still treated as an alias.
            if (UmbracoCompatibilityHelper.MacrosHaveUniqueIds && Guid.TryParse(id.Id, out uniqueId))
            {
                return Get(uniqueId, session);
            }
            return Get(id.Id, session);
        }

        /// <summary>
        /// Same cache-then-query pattern as the alias lookup, keyed by `UniqueId` and backed by
        /// `GuidToPkCache`.
        /// </summary>
        public CmsMacro Get(Guid id, ISession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (id == Guid.Empty)
            {
                return null;
            }

            if (!GuidToPkCache.ContainsKey(id))
            {
                var macro = session.CreateCriteria<CmsMacro>()
                            .Add(Restrictions.Eq("UniqueId", id))
                            .SetMaxResults(1)
                            .UniqueResult<CmsMacro>();

                if (macro == null)
                {
                    return null;
                }

                GuidToPkCache[id] = macro.Id;

                return macro;
            }

            return session.Get<CmsMacro>(GuidToPkCache[id]);

        }

        public IList<CmsMacro> GetAllMacros(ISession session)
        {
            // The alias `"un"` is not used in any restriction. Results are ordered by `MacroName`,
            // ascending.
            var criteria = session.CreateCriteria<CmsMacro>("un")
                                    .AddOrder(Order.Asc("MacroName"));

            return criteria.List<CmsMacro>();

        }

        /// <summary>
        /// Precedence: the item's own non-empty `UniqueId`, then `Guid.Empty` if the flag is off,
        /// else a Guid derived from the alias.
        /// </summary>
        internal Guid GetPredictableGuid(Macro macro)
        {
            if (macro.UniqueId != Guid.Empty)
            {
                return macro.UniqueId;
            }
            
            if (!UmbracoCompatibilityHelper.MacrosHaveUniqueIds)
            {
                return Guid.Empty;
            }
            // E.g. alias `"footer"` passes the string `"macro____footer"` to `ToGuid`.
            return ("macro____" + macro.Alias).ToGuid();
        }

        internal Guid GetPredictableGuid(CmsMacro macro)
        {
            // The entity's `UniqueId` is nullable, so both null and empty fall through to
            // derivation.
            if (macro.UniqueId.HasValue && macro.UniqueId != Guid.Empty)
            {
                return macro.UniqueId.Value;
            }
            if (!UmbracoCompatibilityHelper.MacrosHaveUniqueIds)
            {
                return Guid.Empty;
            }
            return ("macro____" + macro.MacroAlias).ToGuid();
        }

        internal Guid GetPredictableGuid(string macroAlias, MacroProperty property)
        {
            if (property.UniqueId != Guid.Empty)
            {
                return property.UniqueId;
            }
            if (!UmbracoCompatibilityHelper.MacrosHaveUniqueIds)
            {
                return Guid.Empty;
            }
            // E.g. macro `"footer"` with property `"title"` passes `"macro____footer____title"` to
            // `ToGuid`.
            return ("macro____" + macroAlias + "____" + property.Alias).ToGuid();
        }

        internal Guid GetPredictableGuid(string macroAlias, CmsMacroProperty property)
        {
            if (property.UniqueId != null && property.UniqueId != Guid.Empty)
            {
                return property.UniqueId.Value;
            }
            if (!UmbracoCompatibilityHelper.MacrosHaveUniqueIds)
            {
                return Guid.Empty;
            }
            return ("macro____" + macroAlias + "____" + property.MacroPropertyAlias).ToGuid();
        }

        /// <summary>
        /// Copies scalar fields onto the entity. `MacroDontRender` is the inverse of
        /// `RenderContent`.
        /// </summary>
        private void MapValues(CmsMacro destination, Macro source)
        {
            destination.MacroAlias = source.Alias;
            destination.MacroCacheByPage = source.CacheByPage;
            destination.MacroCachePersonalized = source.CachePersonalized;
            destination.MacroDontRender = !source.RenderContent;
            destination.MacroName = source.Name;
            destination.MacroPython = source.DLRScript;
            destination.MacroRefreshRate = source.RefreshRate;
            destination.MacroScriptAssembly = source.Assembly;
            // Becomes `Guid.Empty` when the source has no id and the flag is off.
            destination.UniqueId = GetPredictableGuid(source);

            // A null or empty `Type` falls back to `UserControl`, so one of the two always ends up
            // in `MacroScriptType`.
            if (!string.IsNullOrEmpty(source.Type))
            {
                destination.MacroScriptType = source.Type;
            }
            else
            {
                destination.MacroScriptType = source.UserControl;
            }

            destination.MacroUseInEditor = source.UseInEditor;
            destination.MacroXslt = source.Xslt;
        }

        public void Update(CmsMacro destination, Macro source, ISession session)
        {
            MapValues(destination, source);
            
            // remove 
            var existingProperties = destination.CmsMacroProperties.ToList().Where(existing =>
            {
                // With unique ids, matching compares the stored Guid with one derived from the
                // source macro alias and each source property.
                if (UmbracoCompatibilityHelper.MacrosHaveUniqueIds)
                {
                    return source.Properties.All(x =>
                        existing.UniqueId != this.GetPredictableGuid(source.Alias, x));
                }
                return source.Properties.All(x => x.Alias != existing.MacroPropertyAlias);
            }).ToList();

            foreach (var prop in existingProperties)
            {
                destination.CmsMacroProperties.Remove(prop);
                // Each property is both removed from the collection and deleted as a row.
                session.Delete(prop);
            }

            foreach (var property in source.Properties)
            {
                // Uses the same matching rule as the removal step, so every property that survived
                // removal is found here.
                var macroProperty = destination.CmsMacroProperties.FirstOrDefault(x =>
                {
                    if (UmbracoCompatibilityHelper.MacrosHaveUniqueIds)
                    {
                        return x.UniqueId == this.GetPredictableGuid(source.Alias, property);
                    }
                    return x.MacroPropertyAlias == property.Alias;
                });

                if (macroProperty == null)
                {
                    // `destination.MacroAlias` was just set from `source.Alias`, so this Guid
                    // equals the one used for matching.
                    macroProperty = new CmsMacroProperty
                    {
                        CmsMacro = destination,
                        MacroPropertyAlias = property.Alias,
                        MacroPropertyName = property.Name,
                        MacroPropertySortOrder = Convert.ToByte(property.SortOrder),
                        EditorAlias = property.EditorAlias,
                        UniqueId = GetPredictableGuid(destination.MacroAlias, property)
                    };
                    destination.CmsMacroProperties.Add(macroProperty);
                    session.Save(macroProperty);
                }
                else
                {
                    macroProperty.EditorAlias = property.EditorAlias;
                    macroProperty.MacroPropertyName = property.Name;
                    // `Convert.ToByte` throws an `OverflowException` when the sort order is
                    // outside 0–255.
                    macroProperty.MacroPropertySortOrder = Convert.ToByte(property.SortOrder);
                    session.Update(macroProperty);
                }
            }
        }

        private Dictionary<string, int> AliasToPkCache
        {
            // Stored in the shared context cache under `"MacroHelperAliasToPkCache"`, so every
            // `MacroHelper` on the same execution context shares it. The inner `Dictionary` itself
            // is not concurrent.
            get { return ((Dictionary<string, int>)((ConcurrentDictionary<object, object>)ExecutionContext.ContextCache).GetOrAdd(typeof(MacroHelper).Name + "AliasToPkCache", x => new Dictionary<string, int>())); }
        }

        private Dictionary<Guid, int> GuidToPkCache
        {
            // Same sharing as `AliasToPkCache`, under the key `"MacroHelperGuidToPkCache"`.
            get { return ((Dictionary<Guid, int>)((ConcurrentDictionary<object, object>)ExecutionContext.ContextCache).GetOrAdd(typeof(MacroHelper).Name + "GuidToPkCache", x => new Dictionary<Guid, int>())); }
        }
    }
}
