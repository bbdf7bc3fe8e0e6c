// Stand-in for the CMS host's macro rendering: the template macro tag (umbraco.presentation.templateControls.Macro)
// and the Razor macro script engine (umbraco.MacroEngines.DynamicNodeContext). Not the host itself; only what the
// parts' Razor macro scripts need: Model = the current page's node, Parameter = the macro's parameters.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.WebPages;
using System.Xml;
using Umbraco.Core;

namespace umbraco.presentation.templateControls
{
    public partial class Macro
    {
        /// <summary>Renders the macro's Razor script (cmsMacro.macroPython) with the tag's other attributes as
        /// parameters; a value "[@name]" is the request's value of name.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            var script = ApplicationContext.Current.DatabaseContext.Database.Fetch<string>(
                "SELECT macroPython FROM cmsMacro WHERE macroAlias = @0", Alias).FirstOrDefault();
            if (string.IsNullOrEmpty(script)) return;
            var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string key in Attributes.Keys)
            {
                var value = Attributes[key] ?? "";
                if (value.StartsWith("[@") && value.EndsWith("]"))
                    value = Context.Request[value.Substring(2, value.Length - 3)] ?? "";
                parameters[key] = value;
            }
            writer.Write(MacroEngines.DynamicNodeContext.Execute(script.StartsWith("~") ? script : "~/MacroScripts/" + script,
                UmbracoContext.Current.PageId, parameters));
        }
    }
}

namespace umbraco.MacroEngines
{
    /// <summary>Page base of the Razor macro scripts (~/MacroScripts/*.cshtml).</summary>
    public abstract class DynamicNodeContext : WebPage
    {
        /// <summary>The node of the page the macro renders on (null without one).</summary>
        public new dynamic Model { get; set; }

        /// <summary>The macro's parameters; member names are case-insensitive.</summary>
        public dynamic Parameter { get; set; }

        /// <summary>Runs the script at virtualPath as a WebPages page and returns its output.</summary>
        public static string Execute(string virtualPath, int? pageId, IDictionary<string, string> parameters)
        {
            var page = (DynamicNodeContext)WebPageBase.CreateInstanceFromVirtualPath(virtualPath);
            var node = pageId.HasValue ? DynamicNode.Find(pageId.Value) : null;
            page.Model = node;
            page.Parameter = new DynamicParameters(parameters);
            using (var writer = new StringWriter())
            {
                page.ExecutePageHierarchy(new WebPageContext(new HttpContextWrapper(HttpContext.Current), page, node), writer);
                return writer.ToString();
            }
        }
    }

    /// <summary>A published node: Id, Name, and its other attributes and properties by name.</summary>
    public class DynamicNode : DynamicObject
    {
        private readonly XmlNode _node;
        public DynamicNode(XmlNode node) { _node = node; }

        public static DynamicNode Find(int id)
        {
            var node = presentation.UmbracoContext.PublishedXml().SelectSingleNode("//*[@isDoc][@id='" + id + "']");
            return node == null ? null : new DynamicNode(node);
        }

        public int Id { get { return int.Parse(_node.Attributes["id"].Value); } }
        public string Name { get { return _node.Attributes["nodeName"].Value; } }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            var attribute = _node.Attributes[binder.Name];
            var element = _node.SelectSingleNode(binder.Name);
            result = attribute != null ? attribute.Value : element != null ? element.InnerText : null;
            return attribute != null || element != null;
        }
    }

    /// <summary>The macro parameters as dynamic members, names case-insensitive; an unknown name reads as null.</summary>
    public class DynamicParameters : DynamicObject
    {
        private readonly IDictionary<string, string> _values;
        public DynamicParameters(IDictionary<string, string> values)
        {
            _values = new Dictionary<string, string>(values, StringComparer.OrdinalIgnoreCase);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            string value;
            result = _values.TryGetValue(binder.Name, out value) ? value : null;
            return true;
        }
    }
}
