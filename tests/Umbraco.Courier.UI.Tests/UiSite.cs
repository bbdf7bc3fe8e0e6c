using System;
using System.IO;
using System.Security.Principal;
using System.Web;
using Umbraco.Courier.Core;
using Umbraco.Courier.UI.Application;
using Xunit;

namespace Umbraco.Courier.UI.Tests
{
    [CollectionDefinition("ui")]
    public class UiCollection : ICollectionFixture<UiSite> { }

    /// <summary>
    /// The stand-in host on a new database, a site folder in temp with the shipped
    /// config/courier.config, and the add-on's UCUserSettings table made by its installer.
    /// Settings are read once per run: every test uses this folder. The copy names the site's
    /// paths absolutely, as the engine maps them in a hosted request (a test request is not hosted).
    /// </summary>
    public class UiSite : HostFixture
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "courier-ui-site-" + Guid.NewGuid().ToString("N"));

        public UiSite()
        {
            Directory.CreateDirectory(Path.Combine(Root, "config"));
            var config = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site", "config", "courier.config"));
            File.WriteAllText(Path.Combine(Root, "config", "courier.config"), config.Replace(">~/", ">" + Root + "/"));
            Context.Current.BaseDirectory = Root;
            // the settings are read here, outside a request, from the copy above
            Directory.CreateDirectory(Revisions);
            new InstallHelper().InstallDatabase();
        }

        public string Revisions { get { return Context.Current.MapPath(Settings.revisionsPath); } }

        /// <summary>A back-office request to the URL (path and query), signed in as the administrator.
        /// Make pages before it: a page reads its configuration in its constructor, outside a request here.</summary>
        public static HttpContext Request(string url)
        {
            var parts = url.Split(new[] { '?' }, 2);
            var context = new HttpContext(new HttpRequest("", "http://localhost" + parts[0], parts.Length > 1 ? parts[1] : ""), new HttpResponse(new StringWriter()));
            context.User = new GenericPrincipal(new GenericIdentity("admin"), new string[0]);
            return HttpContext.Current = context;
        }
    }
}
