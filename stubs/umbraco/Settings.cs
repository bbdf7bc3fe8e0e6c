// Stand-in for the CMS host's legacy settings, paths and request helpers (umbraco.GlobalSettings, umbraco.IO,
// umbraco.ui, umbraco.helper) as the back-office parts call them. Not the host itself.
using System.Configuration;
using System.IO;
using System.Web;
using System.Xml;

namespace umbraco
{
    public static class GlobalSettings
    {
        /// <summary>The back office's URL path.</summary>
        public static string Path { get { return IO.IOHelper.ResolveUrl(IO.SystemDirectories.Umbraco); } }
        public static string StorageDirectory { get { return "~/App_Data"; } }
        public static string DbDSN { get { return ConfigurationManager.ConnectionStrings["umbracoDbDSN"].ConnectionString; } }
    }

    /// <summary>The back office's texts (umbraco/config/lang/en.xml).</summary>
    public static class ui
    {
        /// <summary>The text of key in area "general", else the key in brackets.</summary>
        public static string Text(string key) { return Text("general", key) ?? "[" + key + "]"; }

        /// <summary>The text of key in area, or null.</summary>
        public static string Text(string area, string key)
        {
            var path = IO.IOHelper.MapPath(IO.SystemDirectories.Umbraco + "/config/lang/en.xml");
            if (!File.Exists(path)) return null;
            var doc = new XmlDocument();
            doc.Load(path);
            var node = doc.SelectSingleNode("/language/area[@alias='" + area + "']/key[@alias='" + key + "']");
            return node == null ? null : node.InnerText;
        }
    }

    public static partial class library
    {
        public static string ReplaceLineBreaks(string text) { return text.Replace("\r\n", "<br/>").Replace("\n", "<br/>"); }

        /// <summary>The request's cookie value, or "".</summary>
        public static string RequestCookies(string key)
        {
            var cookie = HttpContext.Current.Request.Cookies[key];
            return cookie != null ? cookie.Value : "";
        }

        /// <summary>The query string value, or "".</summary>
        public static string RequestQueryString(string key) { return HttpContext.Current.Request.QueryString[key] ?? ""; }
    }

    public static class helper
    {
        /// <summary>The query string value, else the form value, else "".</summary>
        public static string Request(string key)
        {
            var request = HttpContext.Current.Request;
            return request.QueryString[key] ?? request.Form[key] ?? "";
        }
    }
}

namespace umbraco.IO
{
    public static class SystemDirectories
    {
        public static string Umbraco { get { return "~/umbraco"; } }
    }

    public static class IOHelper
    {
        public static string MapPath(string path) { return Umbraco.Core.IO.IOHelper.MapPath(path); }

        /// <summary>~/x to /x under the application's root.</summary>
        public static string ResolveUrl(string virtualPath)
        {
            return virtualPath.StartsWith("~") ? VirtualPathUtility.ToAbsolute(virtualPath, HttpRuntime.AppDomainAppVirtualPath ?? "/") : virtualPath;
        }
    }
}
