// Stand-in for the CMS host's back office (v7 era), its start page only: the sections that
// config/applications.config registers and the user may open, with the trees config/trees.config registers
// for the chosen section. Sign-in is not rebuilt: the user is the fixed administrator (id 0).
using System.Linq;
using System.Web;
using System.Xml.Linq;
using Umbraco.Core;

namespace Umbraco.Web.BackOffice
{
    /// <summary>The page behind /umbraco/umbraco.aspx.</summary>
    public class ShellPage : System.Web.UI.Page
    {
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            var context = Context;
            var userApps = ApplicationContext.Current.DatabaseContext.Database.Fetch<string>("SELECT app FROM umbracoUser2app WHERE [user] = @0", 0);
            var sections = Load(context, "~/config/applications.config")
                .Where(a => userApps.Contains((string)a.Attribute("alias")))
                .OrderBy(a => (int?)a.Attribute("sortOrder") ?? 0).ToList();
            var app = context.Request.QueryString["app"] ?? sections.Select(a => (string)a.Attribute("alias")).FirstOrDefault();
            var trees = Load(context, "~/config/trees.config")
                .Where(t => (string)t.Attribute("application") == app && (string)t.Attribute("initialize") != "false")
                .OrderBy(t => (int?)t.Attribute("sortOrder") ?? 0);

            var html = new XElement("html",
                new XElement("head", new XElement("title", "Back office")),
                new XElement("body",
                    new XElement("ul", new XAttribute("id", "sections"), sections.Select(a =>
                        new XElement("li", new XElement("a", new XAttribute("href", "umbraco.aspx?app=" + (string)a.Attribute("alias")),
                            new XAttribute("class", (string)a.Attribute("alias") == app ? "current" : ""), (string)a.Attribute("name"))))),
                    new XElement("ul", new XAttribute("id", "trees"), trees.Select(t =>
                        new XElement("li", new XAttribute("data-alias", (string)t.Attribute("alias")), (string)t.Attribute("title")))),
                    new XElement("iframe", new XAttribute("name", "right"), new XAttribute("id", "right"), "")));
            writer.Write("<!DOCTYPE html>\n" + html);
        }

        private static XElement[] Load(HttpContext context, string virtualPath)
        {
            var path = context.Server.MapPath(virtualPath);
            return System.IO.File.Exists(path) ? XDocument.Load(path).Root.Elements("add").ToArray() : new XElement[0];
        }
    }
}
