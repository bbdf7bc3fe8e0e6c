/*
 * Clears or refreshes Umbraco's caches after persisted changes, working across Umbraco versions by
 * branching on UmbracoCompatibilityHelper flags and reaching members not present in every version
 * through UmbracoReflectionHelper or dynamic binding. Most per-entity methods first ask
 * DistributedCache to refresh the cache refresher identified by a GUID. When the running version
 * uses isolated repository caches, they then clear the isolated cache for the matching model
 * interface through ClearIsolatedCache. The generic and name-based ClearRuntimeCache and
 * ClearIsolatedCache overloads all funnel into one Type-based implementation. All methods are
 * static and act on the shared ApplicationContext.Current and DistributedCache.Instance
 * singletons.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Core.Models;
using Umbraco.Core.Services;
using Umbraco.Web;
using Umbraco.Web.Cache;
using System.Net.Http;
using Umbraco.Web.PublishedCache;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Umbraco.Courier.Persistence
{
    /// <summary>
    /// Cache class that relies on reflection to support all currently supported versions of Umbraco
    /// </summary>
    internal class CacheHelper
    {
        /// <summary>
        /// Clears the media cache.
        /// </summary>
        /// <param name="mediaId">The media id.</param>
        public static void ClearMediaCache(int mediaId)
        {
            // Refreshes only the entry for mediaId through the refresher this GUID identifies,
            // where most other methods here refresh all entries.
            DistributedCache.Instance.Refresh(new Guid("B29286DD-2D40-4DDB-B325-681226589FEC"), mediaId);
        }		
        
        /// <summary>
        /// Hard Clear out the whole cache
        /// </summary>
        public static void ClearInternalCache()
        {
            #region Legacy repository cache providers
            // Versions with legacy repository cache providers keep two static singleton providers,
            // each reached and cleared by reflection; the first parameterless Clear overload is
            // chosen on each.
            if (UmbracoCompatibilityHelper.UsesLegacyRepositoryCacheProviders)
                {
                    // Type: Umbraco.Core.Persistence.Caching.RuntimeCacheProvider
                    var runtimeCacheProviderType = UmbracoReflectionHelper.GetType("Umbraco.Core", "Umbraco.Core.Persistence.Caching.RuntimeCacheProvider");
                    // Property: Umbraco.Core.Persistence.Caching.RuntimeCacheProvider.Current
                    object runtimeCacheProvider = UmbracoReflectionHelper.GetStaticProperty(runtimeCacheProviderType, "Current");
                    // Method: public void Clear();
                    UmbracoReflectionHelper.CallMethod(runtimeCacheProvider, "Clear", "noparams", infos => infos.FirstOrDefault(x => !x.GetParameters().Any()));
                    // Type: Umbraco.Core.Persistence.Caching.InMemoryCacheProvider
                    var inMemoryCacheProviderType = UmbracoReflectionHelper.GetType("Umbraco.Core", "Umbraco.Core.Persistence.Caching.InMemoryCacheProvider");
                    // Property: Umbraco.Core.Persistence.Caching.InMemoryCacheProvider.Current
                    object inMemoryCacheProvider = UmbracoReflectionHelper.GetStaticProperty(inMemoryCacheProviderType, "Current");
                    // Method: public void Clear();
                    UmbracoReflectionHelper.CallMethod(inMemoryCacheProvider, "Clear", "noparams", infos => infos.FirstOrDefault(x => !x.GetParameters().Any()));
                } 
                #endregion
            else 
            {
                #region Runtime cache
                // Newer versions expose the runtime cache directly, so it is cleared without
                // reflection.
                ApplicationContext.Current.ApplicationCache.RuntimeCache.ClearAllCache();
                #endregion
            }

            // The isolated repository cache is cleared in addition to the legacy or runtime caches
            // above, not instead of them.
            if (UmbracoCompatibilityHelper.UsesIsolatedRepositoryCache)
            {
                // Read by name through reflection; a null result means there is nothing to clear
                // and the isolated step is skipped.
                var cache = UmbracoReflectionHelper.GetPropertyValue(ApplicationContext.Current.ApplicationCache, "IsolatedRuntimeCache");
                if (cache != null)
                {
                    // On the version equal to VersionSevenThreeFive, no single clear-all call is
                    // used; the private _isolatedCache field is enumerated and each entry's Value
                    // is cleared one by one.
                    if (UmbracoCompatibilityHelper.CurrentUmbracoVersion == UmbracoCompatibilityHelper.VersionSevenThreeFive)
                    {
                        #region Umbraco 7.3.5
                        // Field: IsolatedRuntimeCache._isolatedCache
                        dynamic isolatedCaches = UmbracoReflectionHelper.GetFieldValue(cache, "_isolatedCache");
                        // Each enumerated item is bound at run time, so its Value must expose
                        // ClearAllCache or the dynamic call throws a runtime binder exception.
                        foreach (dynamic isolatedCache in isolatedCaches)
                        {
                            // Method: cache._isolatedCache[type].Value.ClearAllCache();
                            // Unfortunately can't use UmbracoReflectionHelper here, so using DLR instead
                            isolatedCache.Value.ClearAllCache();
                        } 
                        #endregion
                    }
                    else
                    {
                        #region Other versions
                        // Method: IsolatedRuntimeCache.ClearAllCaches();
                        UmbracoReflectionHelper.CallMethod(cache, "ClearAllCaches", new object[] { });
                        #endregion
                    }
                }
            }
        }

        /// <summary>
        /// Clears the routes cache.
        /// </summary>
        public static void ClearRoutesCache()
        {
            // The cast requires the resolver's caches to be PublishedCaches; its private
            // _contentCache field is then read to reach RoutesCache.
            var caches = (PublishedCaches)PublishedCachesResolver.Current.Caches;
            if (caches != null)
            {
                dynamic contentCache = UmbracoReflectionHelper.GetFieldValue(caches, "_contentCache");
                // A null content cache or null RoutesCache skips the clear instead of throwing.
                if (contentCache != null && contentCache.RoutesCache != null)
                    contentCache.RoutesCache.Clear();
            }
        }

        /// <summary>
        /// Clears a particular type from the isolated cache
        /// </summary>
        /// <param name="type">Type to be cleared</param>
        public static void ClearIsolatedCache(Type type)
        {
            // On versions without isolated repository caches this method does nothing.
            if (UmbracoCompatibilityHelper.UsesIsolatedRepositoryCache)
            {
                var cache = UmbracoReflectionHelper.GetPropertyValue(ApplicationContext.Current.ApplicationCache, "IsolatedRuntimeCache");
                if (cache != null)
                {
                    // On the VersionSevenThreeFive version the type argument is not used: every
                    // isolated cache is cleared, exactly as in ClearInternalCache.
                    if (UmbracoCompatibilityHelper.CurrentUmbracoVersion == UmbracoCompatibilityHelper.VersionSevenThreeFive)
                    {
                        #region Umbraco 7.3.5
                        // Field: IsolatedRuntimeCache._isolatedCache
                        dynamic isolatedCaches = UmbracoReflectionHelper.GetFieldValue(cache, "_isolatedCache");
                        foreach (dynamic isolatedCache in isolatedCaches)
                        {
                            // Method: IsolatedRuntimeCache._isolatedCache[type].Value.ClearAllCache();
                            // Unfortunately can't use UmbracoReflectionHelper here, so using DLR instead
                            isolatedCache.Value.ClearAllCache();
                        } 
                        #endregion
                    }
                    else
                    {
                        #region Other versions
                        // Method: IsolatedRuntimeCache.ClearCache<type>();
                        UmbracoReflectionHelper.CallGenericMethod(cache, "ClearCache", type, "noparams", infos =>
                        {
                            // Single needs exactly one ClearCache overload with one generic
                            // argument and no parameters; zero or several matches throw
                            // InvalidOperationException.
                            return infos.Single(x => x.GetGenericArguments().Length == 1 && !x.GetParameters().Any());
                        });
                        #endregion
                    }

                    
                }
            }
        }

        /// <summary>
        /// Generic form for types known at compile time; forwards to the Type overload.
        /// </summary>
        public static void ClearIsolatedCache<T>()
        {
            Type type = typeof(T);
            ClearIsolatedCache(type);
        }

        /// <summary>
        /// Lets a caller name the type by assembly and full name instead of referencing it at
        /// compile time, as ClearDomainCache does for IDomain.
        /// </summary>
        public static void ClearIsolatedCache(string assemblyName, string typeName)
        {
            Type type = UmbracoReflectionHelper.GetType(assemblyName, typeName);
            ClearIsolatedCache(type);
        }

        public static void ClearRuntimeCache(Type type)
        {
            // Looks up the generic, parameterless ClearCacheObjectTypes on the runtime cache's
            // concrete type; Single throws if none or more than one overload matches.
            MethodInfo method = ApplicationContext.Current.ApplicationCache.RuntimeCache.GetType().GetMethods()
                .Where(x => x.Name == "ClearCacheObjectTypes")
                .Single(x => x.GetGenericArguments().Count() == 1 && x.GetParameters().Any() == false);
            // Closes the method over the requested type, e.g. ClearRuntimeCache<ILanguage>() ends
            // up invoking ClearCacheObjectTypes<ILanguage>() on the runtime cache.
            MethodInfo generic = method.MakeGenericMethod(type);
            generic.Invoke(ApplicationContext.Current.ApplicationCache.RuntimeCache, new object[] { });
        }

        public static void ClearRuntimeCache<T>()
        {
            Type type = typeof(T);
            ClearRuntimeCache(type);
        }

        /// <summary>
        /// Same name-based resolution as the matching ClearIsolatedCache overload, applied to the
        /// runtime cache.
        /// </summary>
        public static void ClearRuntimeCache(string assemblyName, string typeName)
        {
            Type type = UmbracoReflectionHelper.GetType(assemblyName, typeName);
            ClearRuntimeCache(type);
        }

        public static void ClearMacroCache(string macroAlias)
        {
            // Refreshes all entries of the refresher identified by this GUID, then drops every
            // isolated IMacro entry on versions that have that cache.
            DistributedCache.Instance.RefreshAll(new Guid("7B1E683C-5F34-43dd-803D-9699EA1E98CA"));
            
            if (UmbracoCompatibilityHelper.UsesIsolatedRepositoryCache)
            {
                ClearIsolatedCache<IMacro>();
            }
            
        }

        public static void ClearTemplateCache(string templateAlias, IFileService fileService)
        {
            // Refreshes all entries of the refresher identified by this GUID before the ITemplate
            // isolated clear.
            DistributedCache.Instance.RefreshAll(new Guid("DD12B6A0-14B9-46e8-8800-C154F74047C8"));
            
            if (UmbracoCompatibilityHelper.UsesIsolatedRepositoryCache)
            {
                ClearIsolatedCache<ITemplate>();
            }
        }

        public static void RefreshContentCache(IContent content)
        {
            // RefreshPageCache receives the content item itself, while the isolated clear that
            // follows drops every cached IContent, not just this one.
            DistributedCache.Instance.RefreshPageCache(content);
            
            if (UmbracoCompatibilityHelper.UsesIsolatedRepositoryCache)
            {
                ClearIsolatedCache<IContent>();
            }
        }

        public static void RefreshAllPublishedContentCache()
        {	
            // Refreshes all published pages and leaves the isolated repository cache untouched.
            DistributedCache.Instance.RefreshAllPageCache();
        }

        public static void ClearDataTypeCache()
        {
            DistributedCache.Instance.RefreshAll(new Guid("35B16C25-A17E-45D7-BC8F-EDAB1DCC28D2"));
                    
            if (UmbracoCompatibilityHelper.UsesIsolatedRepositoryCache)
            {
                ClearIsolatedCache<IDataTypeDefinition>();
            }
        }

        public static void ClearRelationTypeCache()
        {
            //in 6.1 the RelationTypeCacheRefresher wasn't a cacherefresher, so don't attemppt to run cache-refresh for this
            //in 6.2 and onwards the guid exists so it can be used on the distributed cache
            if (UmbracoCompatibilityHelper.HasRelationTypeCacheRefresher)
            {
                DistributedCache.Instance.RefreshAll(new Guid("D8375ABA-4FB3-4F86-B505-92FBA1B6F7C9"));
            }

            // Runs whether or not the distributed refresh above was possible.
            if (UmbracoCompatibilityHelper.UsesIsolatedRepositoryCache)
            {
                ClearIsolatedCache<IRelationType>();
            }
        }

        public static void ClearDictionaryCache(int dId)
        {
            // Only the dictionary item with id dId is refreshed in the distributed cache, but the
            // isolated clear covers all IDictionaryItem entries.
            DistributedCache.Instance.RefreshDictionaryCache(dId);
            
            if (UmbracoCompatibilityHelper.UsesIsolatedRepositoryCache)
            {
                ClearIsolatedCache<IDictionaryItem>();
            }
        }

        public static void ClearContentTypeCache(string id, IContentTypeService contentTypeService)
        {
            // Refreshes all entries of the refresher with this GUID; the same GUID is used by
            // ClearMediaTypeCache.
            DistributedCache.Instance.RefreshAll(new Guid("6902E22C-9C10-483C-91F3-66B7CAE9E2F5"));
            
            if (UmbracoCompatibilityHelper.UsesIsolatedRepositoryCache)
            {
                ClearIsolatedCache<IContentType>();
            }
        }

        public static void ClearMediaTypeCache(string id, IContentTypeService contentTypeService)
        {
            // Same refresher GUID as ClearContentTypeCache; only the isolated cache type cleared
            // afterwards differs.
            DistributedCache.Instance.RefreshAll(new Guid("6902E22C-9C10-483C-91F3-66B7CAE9E2F5"));
            
            if (UmbracoCompatibilityHelper.UsesIsolatedRepositoryCache)
            {
                ClearIsolatedCache<IMediaType>();
            }
        }

        public static void ClearLanguageCache()
        {
            // The fixed key is removed on every version, before any type-based clearing.
            ApplicationContext.Current.ApplicationCache.RuntimeCache.ClearCacheItem("UmbracoLanguageCache");

            // When LanguageAndDomainsUseLegacyCache is false, ILanguage objects are also cleared
            // from the runtime cache by type.
            if (!UmbracoCompatibilityHelper.LanguageAndDomainsUseLegacyCache)
                ClearRuntimeCache<ILanguage>();
            
            if (UmbracoCompatibilityHelper.UsesIsolatedRepositoryCache)
            {
                ClearIsolatedCache<ILanguage>();
            }
        }

        public static void ClearDomainCache()
        {
            ApplicationContext.Current.ApplicationCache.RuntimeCache.ClearCacheItem("UmbracoDomainList");

            // IDomain is named by string and resolved by reflection for both the runtime and the
            // isolated clear.
            if (!UmbracoCompatibilityHelper.LanguageAndDomainsUseLegacyCache)
                ClearRuntimeCache("Umbraco.Core", "Umbraco.Core.Models.IDomain");
            
            if (UmbracoCompatibilityHelper.UsesIsolatedRepositoryCache)
            {
                ClearIsolatedCache("Umbraco.Core", "Umbraco.Core.Models.IDomain");
            }
        }

        public static void ClearMemberTypeCache()
        {
            // Member types get no distributed-cache refresh here; only the isolated cache is
            // cleared, and only on versions that have one.
            if (UmbracoCompatibilityHelper.UsesIsolatedRepositoryCache)
            {
                ClearIsolatedCache<IMemberType>();
            }
        }
    }

}
