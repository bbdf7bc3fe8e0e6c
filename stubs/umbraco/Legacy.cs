// Stand-in for the CMS host's legacy root API (umbraco.library, umbraco.macro, umbraco.xmlHelper,
// umbraco.presentation.UmbracoContext, umbraco.MacroEngines.ExtensionMethodFinder) as the parts call it.
// Not the host itself; only the members the parts call, doing the plain work.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Xsl;
using Umbraco.Core;

namespace umbraco
{
    public static partial class library
    {
        /// <summary>The dictionary item's text in the current UI culture's language, else in the first language
        /// that has one; "" when the key is unknown (cmsDictionary, cmsLanguageText, umbracoLanguage).</summary>
        public static string GetDictionaryItem(string key)
        {
            var rows = ApplicationContext.Current.DatabaseContext.Database.Fetch<DictionaryText>(
                "SELECT l.languageISOCode AS Culture, t.value AS Value FROM cmsDictionary d " +
                "INNER JOIN cmsLanguageText t ON t.UniqueId = d.id INNER JOIN umbracoLanguage l ON l.id = t.languageId " +
                "WHERE d.[key] = @0 ORDER BY l.id", key);
            var culture = Thread.CurrentThread.CurrentUICulture.Name;
            var row = rows.FirstOrDefault(r => string.Equals(r.Culture, culture, StringComparison.OrdinalIgnoreCase)) ?? rows.FirstOrDefault();
            return row != null ? row.Value ?? "" : "";
        }

        public class DictionaryText
        {
            public string Culture { get; set; }
            public string Value { get; set; }
        }
    }

    public partial class macro
    {
        /// <summary>Runs the XSLT over the document with the parameters and the library extension object
        /// (urn:umbraco.library); returns the output text.</summary>
        public static string GetXsltTransformResult(XmlDocument macroXml, XslCompiledTransform xslt, Dictionary<string, object> parameters)
        {
            var args = new XsltArgumentList();
            args.AddExtensionObject("urn:umbraco.library", new LibraryExtension());
            if (parameters != null)
                foreach (var p in parameters) args.AddParam(p.Key, "", p.Value);
            using (var writer = new StringWriter())
            {
                xslt.Transform(macroXml.CreateNavigator(), args, writer);
                return writer.ToString();
            }
        }

        /// <summary>The library's static members as XSLT extension functions.</summary>
        private class LibraryExtension
        {
            public string GetDictionaryItem(string key) { return library.GetDictionaryItem(key); }
        }
    }

    public static partial class xmlHelper
    {
        /// <summary>The XML file at the site path (e.g. /config/dashboard.config).</summary>
        public static XmlDocument OpenAsXmlDocument(string filePath)
        {
            var doc = new XmlDocument();
            doc.Load(IO.IOHelper.MapPath(filePath));
            return doc;
        }

        public static XmlNode ImportXmlNodeFromText(string text, ref XmlDocument xmlDoc)
        {
            var doc = new XmlDocument();
            doc.LoadXml(text);
            return xmlDoc.ImportNode(doc.DocumentElement, true);
        }

        public static XmlAttribute addAttribute(XmlDocument xd, string name, string value)
        {
            var attribute = xd.CreateAttribute(name);
            attribute.Value = value;
            return attribute;
        }

        public static XmlNode addTextNode(XmlDocument xd, string name, string value)
        {
            var node = xd.CreateElement(name);
            node.AppendChild(xd.CreateTextNode(value));
            return node;
        }
    }
}

namespace umbraco.presentation
{
    /// <summary>The legacy request context: the page being rendered (HttpContext.Items["pageID"]).</summary>
    public partial class UmbracoContext
    {
        private readonly HttpContext _http;
        private UmbracoContext(HttpContext http) { _http = http; }

        public static UmbracoContext Current
        {
            get { return HttpContext.Current == null ? null : new UmbracoContext(HttpContext.Current); }
        }

        public int? PageId
        {
            get
            {
                int id;
                var value = _http.Items["pageID"];
                return value != null && int.TryParse(value.ToString(), out id) ? id : (int?)null;
            }
        }
    }
}

namespace umbraco.MacroEngines
{
    public static class ExtensionMethodFinder
    {
        /// <summary>A public static extension method of a loaded assembly named name whose first parameter
        /// takes thisType and whose other parameters take the arguments.</summary>
        public static MethodInfo FindExtensionMethod(Type thisType, object[] args, string name, bool argsContainsThis)
        {
            var rest = argsContainsThis ? args.Skip(1).ToArray() : args;
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null).ToArray(); } })
                .Where(t => t.IsSealed && t.IsAbstract && t.IsDefined(typeof(ExtensionAttribute), false))
                .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .Where(m => m.Name == name && m.IsDefined(typeof(ExtensionAttribute), false))
                .FirstOrDefault(m =>
                {
                    var ps = m.GetParameters();
                    var first = ps[0].ParameterType;
                    if (m.IsGenericMethodDefinition || ps.Length != rest.Length + 1) return false;
                    if (!first.IsAssignableFrom(thisType)) return false;
                    return rest.Select((a, i) => a == null || ps[i + 1].ParameterType.IsInstanceOfType(a)).All(x => x);
                });
        }
    }
}
