/*
 * Thin helpers over the host platform. They cover GUID parsing, dictionary lookups for captions,
 * XPath over the published content XML and logging. They also provide a SQL helper on the host
 * database, a surrogate selector for cloning non-serializable types, a PetaPoco database type and
 * an extension method lookup. Most simply forward to host APIs, so their behaviour follows the
 * host's.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.XPath;
using umbraco.DataLayer;
using Umbraco.Core;

namespace Umbraco.Forms.Data
{
    public class GuidHelper
    {
        /// <summary>
        /// On failure, result is Guid.Empty and false is returned.
        /// </summary>
        public static bool GuidTryParse(string s, out Guid result) { return Guid.TryParse(s, out result); }
    }

    public static class DictionaryHelper
    {
        /// <summary>"#key" → the host dictionary item (when it has a text), else the key without "#"; other texts as given.</summary>
        public static string GetText(string text)
        {
            if (string.IsNullOrEmpty(text) || !text.StartsWith("#")) return text;
            var item = umbraco.library.GetDictionaryItem(text.Substring(1));
            // For example, "#submit" whose dictionary entry has no text returns "submit".
            return string.IsNullOrEmpty(item) ? text.Substring(1) : item;
        }
    }

    public static class XpathExecutionHelper
    {
        /// <summary>The @id of the first node the XPath selects in the published content XML ($currentPage = the
        /// current page's node); string.Empty when none.</summary>
        public static string GetResult(string xpath)
        {
            var xml = new XmlDocument();
            // The root gets id -1 so that "/root" still yields an id when there is no current
            // page.
            xml.LoadXml("<root id=\"-1\" />");
            // Every call reads all rows of cmsContentXml and rebuilds the document.
            foreach (var row in ApplicationContext.Current.DatabaseContext.Database.Fetch<string>("SELECT xml FROM cmsContentXml"))
                if (!string.IsNullOrEmpty(row)) xml.DocumentElement.AppendChild(xmlHelperImport(xml, row));
            var pageId = umbraco.presentation.UmbracoContext.Current != null ? umbraco.presentation.UmbracoContext.Current.PageId : null;
            xpath = xpath.Replace("$currentPage", pageId.HasValue ? "//*[@id='" + pageId.Value + "']" : "/root");
            // Only element results count, so an attribute or text match yields string.Empty;
            // malformed XPath throws.
            var node = xml.SelectSingleNode(xpath) as XmlElement;
            return node != null ? node.GetAttribute("id") : string.Empty;
        }

        private static XmlNode xmlHelperImport(XmlDocument xml, string text) { return umbraco.xmlHelper.ImportXmlNodeFromText(text, ref xml); }
    }

    /// <summary>Forwards to the host's log.</summary>
    public static class LogHelper
    {
        public static void Debug(string message) { Umbraco.Core.Logging.LogHelper.Debug<GuidHelper>(message); }
        /// <summary>
        /// Logs without an exception object, under GuidHelper's type as Debug does.
        /// </summary>
        public static void Error(string message) { Umbraco.Core.Logging.LogHelper.Error<GuidHelper>(message, null); }
        /// <summary>
        /// The exception's message becomes the log text.
        /// </summary>
        public static void Error<T>(Exception exception) { Umbraco.Core.Logging.LogHelper.Error<T>(exception.Message, exception); }
    }

    public static class Helper
    {
        /// <summary>A new helper on the host database per get (its user disposes it).</summary>
        public static ISqlHelper SqlHelper
        {
            get
            {
                // Builds the helper from the host database's connection string and provider name
                // on each access.
                var db = ApplicationContext.Current.DatabaseContext.Database;
                return new umbraco.DataLayer.SqlHelper(db.ConnectionString, db.ProviderName);
            }
        }
    }
}

namespace Umbraco.Forms.Data.CloneHelper
{
    /// <summary>Clones types without [Serializable] by copying their instance fields.</summary>
    public class NonSerialiazableTypeSurrogateSelector : ISurrogateSelector, ISerializationSurrogate
    {
        private ISurrogateSelector _next;

        public void ChainSelector(ISurrogateSelector selector) { _next = selector; }
        public ISurrogateSelector GetNextSelector() { return _next; }

        public ISerializationSurrogate GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector selector)
        {
            // Only types that are not serializable, not interfaces and not ISerializable get this
            // surrogate; for the rest, returning null leaves the formatter's default handling.
            if (!type.IsSerializable && !type.IsInterface && !typeof(ISerializable).IsAssignableFrom(type))
            {
                selector = this;
                return this;
            }
            selector = null;
            return null;
        }

        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            // Writes each instance field, public or not, under its name, and SetObjectData reads
            // them back by the same names and types.
            foreach (var f in Fields(obj.GetType())) info.AddValue(f.Name, f.GetValue(obj));
        }

        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            foreach (var f in Fields(obj.GetType())) f.SetValue(obj, info.GetValue(f.Name, f.FieldType));
            return obj;
        }

        private static FieldInfo[] Fields(Type t)
        {
            // GetFields does not return private fields declared on base types, so those are not
            // copied.
            return t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }
    }
}

namespace Umbraco.Forms.Data.PetaPoco
{
    public class Database : Umbraco.Core.Persistence.Database
    {
        /// <summary>
        /// Passes the connection string and provider name straight to the host's Database.
        /// </summary>
        public Database(string connectionString, string providerName) : base(connectionString, providerName) { }
    }

    public class TableInfo
    {
        public string TableName { get; set; }
        public string PrimaryKey { get; set; }
        public bool AutoIncrement { get; set; }
        public string SequenceName { get; set; }
    }
}

namespace Umbraco.Forms.Core.Data
{
    public static class ExtensionMethodFinderHelper
    {
        public static MethodInfo FindExtensionMethod(Type thisType, object[] args, string name, bool argsContainsThis)
        {
            // Delegates to the host's macro engine lookup unchanged.
            return umbraco.MacroEngines.ExtensionMethodFinder.FindExtensionMethod(thisType, args, name, argsContainsThis);
        }
    }
}
