/*
 * Reads settings from an XML file, keeping the parsed document in the ASP.NET runtime cache keyed
 * by its file path and tied to a file dependency so that edits to the file evict it. Each lookup
 * queries this primary document first, unless the parameterless constructor was used, and falls
 * back to Context.Current.SettingsXml when the primary query yields null. The string, boolean,
 * list, key/value and item-provider helpers all build an XPath and go through these same lookup
 * methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Xml;
using Umbraco.Courier.Core.Helpers;

namespace Umbraco.Courier.Core.Configuration
{
    public class SettingsManager
    {
        #region Private Fields and Constructor

        /// <summary>
        /// Set only by the parameterless constructor; when true, every lookup skips the primary
        /// file and queries Context.Current.SettingsXml directly.
        /// </summary>
        private readonly bool _primaryIsNull;

        public SettingsManager(string primarySettingsFile)
        {
            // If it was a full file path given - 
            // then no need to re-map - just use what was provided.

            if (Path.IsPathRooted(primarySettingsFile))
            {
                this.PrimarySettingsFile = primarySettingsFile;
            }
            else
            {
                this.PrimarySettingsFile = Context.Current.MapPath(primarySettingsFile);    
            }
        }

        public SettingsManager()
        {
            _primaryIsNull = true;
        }

        /// <summary>
        /// Loads and caches the document only if no cache entry exists; an entry that is already
        /// cached is returned as is, not re-read from disk.
        /// </summary>
        public void Reload()
        {
            EnsureSettingsDocument();
        }

        #endregion

        #region Private XML Methods

        private XmlDocument PrimarySettings
        {
            get
            {
                // The entry may be missing because it was never loaded or because the
                // CacheDependency evicted it after the file changed; either way it is rebuilt from
                // disk.
                var doc = (XmlDocument)HttpRuntime.Cache[PrimarySettingsFile];

                if (doc == null)
                {
                    doc = EnsureSettingsDocument();
                }

                return doc;
            }
        }

        private XmlDocument EnsureSettingsDocument()
        {
            // Covers the parameterless constructor, where PrimarySettingsFile is never assigned:
            // the path then comes from Context.Current.SettingsFilePath and is kept for later
            // calls.
            if (string.IsNullOrEmpty(PrimarySettingsFile))
            {
                PrimarySettingsFile = Context.Current.SettingsFilePath;
            }

            object fileCache = HttpRuntime.Cache[PrimarySettingsFile];

            if (fileCache == null)
            {
                XmlDocument doc = new XmlDocument();
                var reader = new XmlTextReader(PrimarySettingsFile);
                // With no resolver, the reader does not fetch external resources such as DTDs
                // referenced by the file.
                reader.XmlResolver = null;
                try
                {
                    doc.Load(reader);
                    // The CacheDependency removes this entry when the file is modified, so the
                    // next PrimarySettings access parses the new contents.
                    HttpRuntime.Cache.Insert(PrimarySettingsFile, doc, new CacheDependency(PrimarySettingsFile));
                }
                catch (XmlException ex)
                {
                    // The parser's exception is kept as InnerException, so its line and position
                    // details are still available.
                    throw new XmlException("Your Courier.config file fails to pass as valid XML. Refer to the InnerException for more information", ex);
                }
                finally
                {
                    // Runs on success and failure alike, so the file handle is released even when
                    // parsing throws.
                    reader.Close();
                }

                return doc;
            }
            else
            {
                return (XmlDocument)fileCache;
            }
        }

        #endregion

        #region Public Properties

        public string PrimarySettingsFile { get; set; }

        #endregion

        #region Public Methods


        public virtual List<string> GetConfigurationCollection(string key)
        {
            return GetConfigurationCollection(key, false);
        }

        /// <summary>
        /// Returns an empty list when the node list is null; with forceLowerCase each value is
        /// lower-cased before it is added, e.g. "Media" becomes "media".
        /// </summary>
        public virtual List<string> GetConfigurationCollection(string key, bool forceLowerCase)
        {
            XmlNodeList nodes = GetConfigurationNodeList(key);
            List<string> items = new List<string>();
            if (nodes != null)
            {
                foreach (XmlNode conf in nodes)
                {
                    string val = conf.GetNodeValue();
                    if (forceLowerCase)
                        val = val.ToLower();
                    items.Add(val);
                }
            }
            return items;
        }

        public virtual Dictionary<string, string> GetConfigurationKeyValueCollection(string key)
        {
            return GetConfigurationKeyValueCollection(key, false);
        }

        public virtual Dictionary<string, string> GetConfigurationKeyValueCollection(string key, bool forceLowerCase)
        {
            XmlNodeList nodes = GetConfigurationNodeList(key);
            Dictionary<string, string> items = new Dictionary<string, string>();
            foreach (XmlNode conf in nodes)
            {
                var val = conf.GetNodeValue();
                if (forceLowerCase)
                    val = val.ToLower();
                // Each node must carry a "key" attribute; Dictionary.Add throws ArgumentException
                // when two nodes share the same key.
                items.Add(conf.Attributes["key"].Value, val);
            }

            return items;
        }

        /// <summary>
        /// Gets a specific node given an XPath string.
        /// </summary>
        /// <param name="xpath">The XPath used to locale the node.</param>
        /// <returns>The node specified by the XPath string.</returns>
        public virtual XmlNode GetConfigurationNode(string xpath)
        {
            XmlNode node = null;

            // The primary document is queried first, so a node present there overrides the same
            // XPath in Context.Current.SettingsXml.
            if ((!_primaryIsNull))
            {
                node = this.PrimarySettings.SelectSingleNode(xpath);
            }

            if (node == null)
            {
                node = Context.Current.SettingsXml.SelectSingleNode(xpath);
            }

            return node;
        }

        /// <summary>
        /// Get's a nodes value. This method will default to the passed in defaultValue if the xpath doesn't return anything.
        /// </summary>
        /// <param name="xpath">The XPath used to locate the node.</param>
        /// <param name="defaultValue">The value on which to default if the XPath query returns nothing.</param>
        /// <returns>The value of the node.</returns>
        public virtual string GetConfigurationNodeValue(string xpath, string defaultValue)
        {
            XmlNode node = null;

            if ((!_primaryIsNull))
            {
                node = this.PrimarySettings.SelectSingleNode(xpath);
            }

            if (node == null)
            {
                node = Context.Current.SettingsXml.SelectSingleNode(xpath);
            }

            // A node missing from both documents yields defaultValue; a node that exists with
            // empty text still goes through GetNodeValue.
            if (node == null)
            {
                return defaultValue;

            }

            return node.GetNodeValue();
        }

        public virtual bool GetConfigurationNodeValue(string xpath, bool defaultValue)
        {
            XmlNode node = null;

            if ((!_primaryIsNull))
            {
                node = this.PrimarySettings.SelectSingleNode(xpath);
            }

            if (node == null)
            {
                node = Context.Current.SettingsXml.SelectSingleNode(xpath);
            }

            if (node == null)
            {
                return defaultValue;
            }
            var result = node.GetNodeValue();

            // Exactly "true" short-circuits; otherwise bool.Parse accepts "True" or "false" in any
            // case and throws FormatException for other text, such as "yes".
            return result == "true" || bool.Parse(result);
        }


        /// <summary>
        /// Gets the nodes given an XPath string.
        /// </summary>
        /// <param name="xpath">The XPath used to locale the nodes.</param>
        /// <returns>The nodes specified by the XPath string.</returns>
        public virtual XmlNodeList GetConfigurationNodeList(string xpath)
        {
            XmlNodeList node = null;

            if ((!_primaryIsNull))
            {
                node = this.PrimarySettings.SelectNodes(xpath);

            }
            // The fallback document is queried only when the primary lookup was skipped or
            // returned null.
            if ((node == null))
            {
                node = Context.Current.SettingsXml.SelectNodes(xpath);
            }

            return node;
        }

        /// <summary>
        /// Gets an ItemProvider's configuration for a particular provider type.
        /// </summary>
        /// <param name="providerType">The nodeName of the ItemProvider in the 'configuration/itemProviders' section of the settings.</param>
        /// <returns>The XmlNode with all child nodes containing the settings the specific ItemProvider's needs.</returns>
        public virtual XmlNode GetItemProviderConfiguration(string providerType)
        {
            // The provider type is the element name under itemProviders, e.g. "umbracoMedia" gives
            // "/configuration/itemProviders/umbracoMedia".
            string xpath = "/configuration/itemProviders/" + providerType;
            return this.GetConfigurationNode(xpath);
        }

        public virtual XmlNode GetItemProviderConfiguration(ItemProvider providerType)
        {
            string s = providerType.GetType().Name;
            // Camel-cases the runtime type name: a provider of type "MediaItemProvider" is looked
            // up as the element "mediaItemProvider".
            string providerNodeName = s.Substring(0, 1).ToLower() + s.Substring(1);
            return GetItemProviderConfiguration(providerNodeName);
        }

        public virtual Dictionary<string, string> GetItemProviderConfigurationKeys(ItemProvider providerType)
        {
            XmlNode node = GetItemProviderConfiguration(providerType);
            return GetItemProviderConfigurationKeys(node);
        }

        public virtual Dictionary<string, string> GetItemProviderConfigurationKeys(string providerType)
        {
            XmlNode node = GetItemProviderConfiguration(providerType);
            return GetItemProviderConfigurationKeys(node);
        }

        /// <summary>
        /// Returns an empty dictionary when the provider node is null, e.g. when neither document
        /// contains it.
        /// </summary>
        public virtual Dictionary<string, string> GetItemProviderConfigurationKeys(XmlNode ns)
        {
            Dictionary<string, string> sd = new Dictionary<string, string>();

            if (ns != null)
            {
                foreach (XmlNode kv in ns.ChildNodes)
                {
                    string value = string.Empty;
                    // Gathers the non-empty values of a setting's child nodes into one
                    // ';'-separated string: children with values "a" and "b" give "a;" then
                    // "a;b;", trimmed to "a;b".
                    if (kv.HasChildNodes)
                    {
                        foreach (XmlNode c in kv.ChildNodes)
                        {
                            string c1 = c.GetNodeValue();
                            if (!string.IsNullOrEmpty(c1))
                            {
                                value += c1 + ";";
                            }
                        }

                        value = value.TrimEnd(';');
                    }

                    // When the children produced nothing, the setting's own value is used instead.
                    if (string.IsNullOrEmpty(value))
                    {
                        value = kv.GetNodeValue();
                    }

                    // When two settings have the same element name, only the first one is kept and
                    // later ones are ignored.
                    if (!sd.Keys.Contains(kv.Name))
                    {
                        sd.Add(kv.Name, value);
                    }
                }
            }

            return sd;
        }

        #region Helper Methods for Overriding Configurations
        /// <summary>
        /// Returns the settings based on the config node specified
        /// </summary>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public virtual string GetCoreConfiguration(string key, string defaultValue)
        {
            // Looks only under /configuration/settings, e.g. key "logLevel" becomes
            // "/configuration/settings/logLevel"; when neither document has the node, defaultValue
            // is returned.
            string xpath = "/configuration/settings/" + key;
            XmlNode node = this.GetConfigurationNode(xpath);

            if (node != null)
            {
                return node.GetNodeValue();
            }

            return defaultValue;
        }

        #endregion

        #endregion
    }
}
