/*
 * Holds one process-wide set of pluggable providers for logging, dictionary text, type finding,
 * database access, cache clearing and Umbraco context. The first read of Instance runs the private
 * constructor, which builds every provider from a type name held in configuration. After that, the
 * properties only return the stored objects, because nothing else assigns the fields.
 */
using System;
using System.Configuration.Provider;
using System.Web.Configuration;
using System.Web.Hosting;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Providers;

namespace Umbraco.Forms.Core.Managers
{
    public class ProviderManager
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode runs the constructor once, even under
        /// concurrent first access, and caches any exception it throws, so a bad setting makes
        /// every later Instance read fail as well.
        /// </summary>
        private static readonly Lazy<ProviderManager> _instance = new Lazy<ProviderManager>(() => new ProviderManager());
        public static ProviderManager Instance
        {
            get { return _instance.Value; }
        }

        private LogProviderType logProvider;
        public LogProviderType LogProvider
        {
            get { return this.logProvider; }
        }

        private DictionaryProviderType dictionaryProvider;
        public DictionaryProviderType DictionaryProvider
        {
            get { return this.dictionaryProvider; }
        }

        private TypeFinderType typeFinderProvider;
        public TypeFinderType TypeFinderProvider
        {
            get { return this.typeFinderProvider; }
        }

        private DatabaseProviderType databaseProvider;
        public DatabaseProviderType DatabaseProvider
        {
            get { return this.databaseProvider; }
        }

        private CacheClearerProviderType cacheClearerProvider;
        public CacheClearerProviderType CacheClearerProvider
        {
            get { return this.cacheClearerProvider; }
        }

        private UmbracoContextProviderType umbracoContextProvider;
        public UmbracoContextProviderType UmbracoContextProvider
        {
            get { return this.umbracoContextProvider; }
        }

        private ProviderManager()
        {
            Initialize();
        }

        private void Initialize()
        {
            // Each setting must name a type that Type.GetType can resolve, with a public
            // parameterless constructor and deriving from the cast target; otherwise
            // initialisation throws and the providers after it are not created.
            this.typeFinderProvider = (TypeFinderType)Activator.CreateInstance(Type.GetType(Configuration.GetSetting("TypeFinderProvider")));
            this.logProvider = (LogProviderType)Activator.CreateInstance(Type.GetType(Configuration.GetSetting("LogProvider")));
            this.dictionaryProvider = (DictionaryProviderType)Activator.CreateInstance(Type.GetType(Configuration.GetSetting("DictionaryProvider")));
            this.databaseProvider = (DatabaseProviderType)Activator.CreateInstance(Type.GetType(Configuration.GetSetting("DatabaseProvider")));
            this.cacheClearerProvider = (CacheClearerProviderType)Activator.CreateInstance(Type.GetType(Configuration.GetSetting("CacheClearerProvider")));
            this.umbracoContextProvider = (UmbracoContextProviderType)Activator.CreateInstance(Type.GetType(Configuration.GetSetting("UmbracoContextProvider")));
        }
    }
}
