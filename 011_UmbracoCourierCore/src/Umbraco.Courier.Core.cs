using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Net.Mime;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Web;
using System.Web.Caching;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.SessionState;
using System.Web.UI;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Umbraco.Courier.Core.Configuration;
// Namespace of a newer generation, not part of this program.
//using Umbraco.Courier.Core.Configuration.RestExtensions;
// Namespace of a newer generation, not part of this program.
//using Umbraco.Courier.Core.Constants;
using Umbraco.Courier.Core.Diagnostics;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Exceptions;
using Umbraco.Courier.Core.Helpers;
// Namespace of a newer generation, not part of this program.
//using Umbraco.Courier.Core.LineageResources;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.Core.ProviderModel;
// Namespace of a newer generation, not part of this program.
//using Umbraco.Courier.Core.Rest;
// Namespace of a newer generation, not part of this program.
//using Umbraco.Courier.Core.Settings;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Contains instance objects that are constant troughout the lifetime of
    /// the application.
    /// </summary>
    public class Context
    {
        /// <summary>
        /// Defaults to the hosting environment's physical application path; it is null when the
        /// code runs outside ASP.NET hosting until a caller assigns a folder.
        /// </summary>
        private string _baseDirectory = HostingEnvironment.ApplicationPhysicalPath;
        private string _settingsFilePath = "";
        private SettingsManager _settings;
        private XmlDocument _settingsXml;
        private const string DefaultSettingsFilePath = "~/config/courier.config";
        /// <summary>
        /// Created eagerly when the type is first used, so every caller of Current shares one
        /// instance, along with its cached settings and base folder.
        /// </summary>
        private static readonly Context SingletonInstance = new Context();

        private Context()
        {

        }

        public string BaseDirectory
        {
            get
            {
                return _baseDirectory;
            }
            set
            {
                _baseDirectory = value;
            }
        }
        public static Context Current
        {
            get
            {
                return SingletonInstance;
            }
        }

        public bool HasHttpContext
        {
            get { return HttpContext.Current != null; }
        }

        /// <summary>
        /// Gets the settings manager for the default, custom or active settings
        /// </summary>
        public SettingsManager Settings
        {
            get
            {
                // The manager is built lazily on first read and then kept, so changing
                // SettingsFilePath afterwards has no effect unless Settings is reassigned
                // internally.
                if (_settings != null)
                {
                    return _settings;
                }

                // A custom path set through SettingsFilePath takes precedence; an empty or null
                // path falls back to the parameterless SettingsManager.
                if (!string.IsNullOrEmpty(_settingsFilePath))
                {

                    _settings = new SettingsManager(_settingsFilePath);

                }
                else
                {
                    _settings = new SettingsManager();
                }

                return _settings;

            }
            internal set
            {
                _settings = value;
            }
        }

        public string SettingsFilePath
        {
            get
            {
                // The stored path is mapped on every read, so the result follows the current
                // BaseDirectory and HTTP context rather than the values in place when the path was
                // set.
                if (!string.IsNullOrEmpty(_settingsFilePath))
                {
                    return MapPath(_settingsFilePath);
                }
                return MapPath(DefaultSettingsFilePath);
            }
            set
            {
                _settingsFilePath = value;
            }
        }

        /// <summary>
        /// Gets the settings xml for the default settings
        /// </summary>
        public XmlDocument SettingsXml
        {
            get
            {
                // Reads and writes use the same cache key, so the document loaded from a custom
                // settings path replaces the default one under that key.
                XmlDocument settingsXml = (XmlDocument)HttpRuntime.Cache["UmbracoCourierDefaultConfig"];
                if (settingsXml == null)
                {
                    settingsXml = EnsureSettingsDocument();
                }
                return settingsXml;
            }
        }

        private XmlDocument EnsureSettingsDocument()
        {
            object cachedFile = HttpRuntime.Cache["UmbracoCourierDefaultConfig"];
            // The path is resolved before the cache check so that the file dependency below
            // watches the same file that gets loaded.
            string settingsFile = SettingsFilePath;
            if (cachedFile == null)
            {

                var settingsXml = new XmlDocument();
                var reader = new XmlTextReader(settingsFile);
                try
                {

                    settingsXml.Load(reader);
                    // The file dependency evicts the entry when the settings file changes, so the
                    // next read reloads it from disk.
                    HttpRuntime.Cache.Insert("UmbracoCourierDefaultConfig", settingsXml, new CacheDependency(settingsFile));
                }
                catch (XmlException xex)
                {
                    // The original parse error is kept as the inner exception so that the line and
                    // position of the failure are preserved.
                    throw new XmlException("Your /config/Courier.config file fails to pass as valid XML. Refer to the InnerException for more information", xex);
                }
                reader.Close();

                return settingsXml;
            }
            return (XmlDocument)cachedFile;
        }

        /// <summary>
        /// Gets the full path for the given path
        /// </summary>
        /// <param name="path">The path to map to on the file system</param>
        /// <returns>String representation of the full path</returns>
        public string MapPath(string path)
        {
            try
            {
                return IO.MapPath(path, HasHttpContext, BaseDirectory);
            }
            catch (Exception)
            {
                // Any mapping failure returns the input unchanged, so callers may receive a
                // virtual or relative path instead of a physical one.
                return path;
            }
        }

        /// <summary>
        /// Gets the url based on the given path and the application virtual root
        /// </summary>
        /// <param name="virtualPath">The path to evaluate</param>
        /// <returns>String representation of the full url</returns>
        public string ResolveUrl(string virtualPath)
        {
            if (virtualPath.StartsWith("~"))
            {
                // The application root replaces the leading "~", and any doubled slash is
                // collapsed. For example, "~/config/x" under root "/app" becomes "/app/config/x",
                // and under the site root (empty) it becomes "/config/x".
                return virtualPath.Replace("~", Root).Replace("//", "/");
            }
            return VirtualPathUtility.ToAbsolute(virtualPath, string.IsNullOrEmpty(Root) ? "/" : Root);
        }

        public string Root
        {
            get
            {
                var path = HttpRuntime.AppDomainAppVirtualPath ?? string.Empty;
                // A site-root application reports "/", which is turned into an empty string so
                // that concatenating it with "~/..." paths does not produce a leading "//".
                if (path == "/")
                    path = string.Empty;
                return path;
            }
        }
    }

    /// <summary>
    /// Defines a helper class to compare dependencies against each other
    /// </summary>
    public class DependencyComparer : IEqualityComparer<Dependency>
    {
        #region IEqualityComparer<Dependency> Members

        /// <summary>
        /// Compares one dependency to another for equality
        /// </summary>
        /// <param name="x">The first dependency to compare</param>
        /// <param name="y">The second deependency to compare</param>
        /// <returns>Boolean indicating if the two dependencies are equal</returns>
        public bool Equals(Dependency x, Dependency y)
        {
            // Check whether the compared objects reference the same data. 
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            // Check whether any of the compared objects is null. 
            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
            {
                return false;
            }
            // Two dependencies are equal when they have the same Name and an ItemId that compares
            // as zero; reference equality and nulls are handled above.
            return x.Name == y.Name && x.ItemId.CompareTo(y.ItemId) == 0;
        }

        /// <summary>
        /// Gets the hash code of a dependency
        /// </summary>
        /// <param name="resource">The dependency to evaluate</param>
        /// <returns>The hashcode of the dependency</returns>
        public int GetHashCode(Dependency resource)
        {
            if (Object.ReferenceEquals(resource, null)) return 0;
            // The hash combines the UniqueKey of ItemId with Name. Items that are equal here must
            // therefore also produce the same UniqueKey, or hashed lookups will miss matches.
            int hashResourceId = resource.ItemId.UniqueKey().GetHashCode();
            int hashResourceName = resource.Name.GetHashCode();
            return hashResourceName ^ hashResourceId;
        }

        #endregion
    }
}
