/*
 * Represents one configured repository. The XML-settings constructor reads name, alias, visibility
 * and provider type from attributes and resolves a provider from RepositoryProviderCollection,
 * while the other constructor wraps a given provider directly. Localrevisions lists the revision
 * folders stored under this repository's alias. Disposal releases the provider.
 */
using System;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.Core.Diagnostics.Logging;
using Umbraco.Courier.Core.Helpers;
using Umbraco.Courier.Core.ProviderModel;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Umbraco.Courier.Core
{
    public class Repository : IDisposable
    {
        /// <summary>
        /// Guards Dispose(bool) so the provider is released at most once, even if Dispose is called
        /// repeatedly.
        /// </summary>
        private bool _disposed = false;

        public string Alias { get; set; }
        public string Name { get; set; }
        public RepositoryProvider Provider { get; private set; }
        public XmlNode SettingsXml { get; private set; }
        public bool Visible { get; set; }

        /// <summary>
        /// Initializes a new repository instance
        /// </summary>
        public Repository(XmlNode settingsXml, ExecutionContext ctx)
        {
            this.LoadSettings(settingsXml, ctx);
        }

        /// <summary>
        /// Sets only the provider; SettingsXml, Name and Alias stay null and Visible stays false.
        /// </summary>
        public Repository(RepositoryProvider provider)
        {
            this.Provider = provider;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Repository()
        {
            // The finalizer passes false, so the provider is not disposed from the finalizer
            // thread.
            this.Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed)
            {
                return;
            }

            if (disposing)
            {
                this.Provider.DisposeIfDisposable();
            }

            this._disposed = true;
        }

        /// <summary>
        /// Returns an entry for each subfolder of revisionsPath/&lt;Alias&gt; that holds at least
        /// one .md5 file; the root folder must exist, since Directory.GetDirectories throws
        /// otherwise.
        /// </summary>
        public List<string> Localrevisions()
        {
            var rootFolder = Context.Current.MapPath(Settings.revisionsPath + "/" + this.Alias);

            var folders = new List<string>();

            foreach (var folder in Directory.GetDirectories(rootFolder))
            {
                if (Directory.GetFiles(folder, "*.md5").Any())
                {
                    // Substring starts at the last separator, so each entry keeps that separator
                    // in front of the folder name.
                    folders.Add(folder.Substring(folder.LastIndexOf(IO.DirSepChar)));
                }
            }

            return folders;
        }

        private void LoadSettings(XmlNode settingsXml, ExecutionContext ctx)
        {
            this.SettingsXml = settingsXml;
            // The name, alias, visible and type attributes must all be present, and visible must
            // parse as true or false.
            this.Name = settingsXml.Attributes.GetNamedItem("name").Value;
            this.Alias = settingsXml.Attributes.GetNamedItem("alias").Value;
            this.Visible = bool.Parse(settingsXml.Attributes.GetNamedItem("visible").Value);

            var providerType = settingsXml.Attributes.GetNamedItem("type").Value;

            Guid repositoryGuid;
            // The type attribute may be a provider GUID or a string key, and each form is looked
            // up through its own ContainsProvider overload; an unmatched value leaves Provider
            // null.
            if (Guid.TryParse(providerType, out repositoryGuid))
            {
                if (RepositoryProviderCollection.Instance.ContainsProvider(repositoryGuid))
                {
                    this.Provider = RepositoryProviderCollection.Instance.GetProvider(repositoryGuid, ctx);
                }
                
            }
            else
            {
                if (RepositoryProviderCollection.Instance.ContainsProvider(providerType))
                {
                    this.Provider = RepositoryProviderCollection.Instance.GetProvider(providerType, ctx);
                }
            }

            // An unknown type leaves no provider; RepositoryStorage.GetAll filters those.
            if (Provider != null)
                this.Provider.LoadSettings(this.SettingsXml);

        }
    }
}
