/*
 * Shared helpers: JSON settings, database and version checks, placeholder parsing through the
 * registered parsers, and locked access to the Umbraco runtime cache.
 */
using System;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Umbraco.Core;
using Umbraco.Forms.Core.Providers;

namespace Umbraco.Forms.Core
{
    public static class FormsJsonSerializerSettings
    {
        /// <summary>
        /// A new settings object on every get, so callers may change it without affecting others.
        /// </summary>
        public static JsonSerializerSettings Default { get { return new JsonSerializerSettings(); } }
    }

    public static class CompatibilityHelper
    {
        public static bool IsMySQL
        {
            get
            {
                var db = ApplicationContext.Current != null ? ApplicationContext.Current.DatabaseContext.Database : null;
                // True when the provider name contains "MySql" in any case; false when there is no
                // application context.
                return db != null && (db.ProviderName ?? "").IndexOf("MySql", StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        /// <summary>
        /// Always true.
        /// </summary>
        public static bool IsVersion4dot5OrNewer { get { return true; } }

        public static bool IsVersion7OrNewer { get { return Umbraco.Core.Configuration.UmbracoVersion.Current.Major >= 7; } }
    }

    public static class StringHelper
    {
        /// <summary>Every placeholder parser, highest priority first.</summary>
        public static string ParsePlaceHolders(HttpContext context, Record record, string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            foreach (var parser in PlaceHolderParserTypeCollection.Instance.GetProviders())
                value = parser.Parse(context, record, value);
            return value;
        }
    }
}

namespace Umbraco.Forms.Core.Extensions
{
    public static class StringExtensions
    {
        public static string ParsePlaceHolders(this string value)
        {
            // Uses the current request and no record.
            return StringHelper.ParsePlaceHolders(HttpContext.Current, null, value);
        }

        public static string XmlName(this string value)
        {
            return Umbraco.Forms.Data.XmlHelper.XmlName(value);
        }
    }
}

namespace Umbraco.Forms.Core.Services
{
    public static class CacheService
    {
        public static void ClearCacheItem(string key)
        {
            ApplicationContext.Current.ApplicationCache.RuntimeCache.ClearCacheItem(key);
        }

        public static T GetCacheItem<T>(string key, object syncLock, TimeSpan timeout, Func<T> getItem)
        {
            // The caller's lock object serializes every caller that shares it around the cache
            // call.
            lock (syncLock)
                return ApplicationContext.Current.ApplicationCache.RuntimeCache.GetCacheItem(key, getItem, timeout);
        }
    }
}
