// Stand-in for the CMS host's legacy macro markup for the rich-text editor (umbraco.macro tags, MacroContentByHttp)
// and the legacy page object (umbraco.page). Not the host itself; only the members the parts call.
using System;
using System.Collections;
using System.IO;
using System.Web;
using System.Web.UI;

namespace umbraco
{
    public partial class macro
    {
        /// <summary>The editor's macro holder start tag: one umb_ attribute per macro attribute.</summary>
        public static string renderMacroStartTag(Hashtable attributes, int pageId, Guid versionId)
        {
            var tag = "<div class=\"umbMacroHolder\" ";
            foreach (DictionaryEntry a in attributes)
                tag += "umb_" + a.Key + "=\"" + HttpUtility.HtmlAttributeEncode(Convert.ToString(a.Value)) + "\" ";
            return tag + "contentEditable=\"false\">";
        }

        public static string renderMacroEndTag()
        {
            return "<!-- endUmbMacro --></div>";
        }

        /// <summary>The macro's output (alias in attribute macroAlias, the other attributes as its parameters) on the page.</summary>
        public static string MacroContentByHttp(int PageID, Guid PageVersion, Hashtable attributes)
        {
            var control = new presentation.templateControls.Macro { Alias = Convert.ToString(attributes["macroAlias"]) };
            foreach (DictionaryEntry a in attributes)
                if (!"macroAlias".Equals(a.Key)) control.Attributes[a.Key.ToString()] = Convert.ToString(a.Value);
            HttpContext.Current.Items["pageID"] = PageID;
            using (var writer = new StringWriter())
            {
                control.RenderControl(new HtmlTextWriter(writer));
                return writer.ToString();
            }
        }
    }

    /// <summary>The page being rendered (node id and version); made the request's current page.</summary>
    public class page
    {
        public page(int id, Guid version)
        {
            PageID = id;
            Version = version;
            HttpContext.Current.Items["pageID"] = id;
        }

        public int PageID { get; private set; }
        public Guid Version { get; private set; }
    }
}
