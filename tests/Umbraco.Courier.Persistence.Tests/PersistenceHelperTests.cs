/*
 * Checks the persistence helpers against the live application context set up by HostFixture.
 * Reflection and a derived attribute reach internals: the application-init delegate list and the
 * protected IsAuthorized check. The content-XML and cache tests change the shared host database
 * and caches directly, then check the outcome through raw SQL and cache reads.
 */
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Controllers;
using Umbraco.Core;
using Umbraco.Core.Models;
using Umbraco.Core.Models.Rdbms;
using Umbraco.Courier.Persistence;
using Umbraco.Courier.Persistence.Upgrades;
using Xunit;

public class PersistenceHelperTests : IClassFixture<HostFixture>
{
    private readonly HostFixture _host;
    public PersistenceHelperTests(HostFixture host) { _host = host; }

    /// <summary>
    /// Exposes the protected IsAuthorized so the test can call it with a hand-built action context.
    /// </summary>
    private class UpgradeGate : AuthorizeUpgradeAttribute
    {
        public bool Allows(HttpActionContext context) { return IsAuthorized(context); }
    }

    [Fact]
    public void Startup_scan_hooks_the_upgrade_authentication_into_each_application()
    {
        // ApplicationInit is a private static event field, so it is read with NonPublic | Static
        // flags and GetValue(null).
        var init = (System.Delegate)typeof(UmbracoApplicationBase).GetField("ApplicationInit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        Assert.Contains(init.GetInvocationList(), d => d.Target is AuthenticationEventHandler);
    }

    [Fact]
    public void Upgrade_endpoint_admits_only_the_upgrader_role()
    {
        var request = new HttpRequestMessage();
        var context = new HttpActionContext(new HttpControllerContext { Request = request, RequestContext = new HttpRequestContext() }, new ReflectedHttpActionDescriptor());
        // The thread principal is saved and restored in finally, so the principals set below do
        // not leak into other tests.
        var before = Thread.CurrentPrincipal;
        try
        {
            // An identity with no claims must be refused.
            Thread.CurrentPrincipal = new ClaimsPrincipal(new ClaimsIdentity());
            Assert.False(new UpgradeGate().Allows(context));
            // A claim of type "Role" with the value "ServiceUpgrader" is what admits the request.
            Thread.CurrentPrincipal = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("Role", "ServiceUpgrader") }));
            Assert.True(new UpgradeGate().Allows(context));
        }
        finally { Thread.CurrentPrincipal = before; }
    }

    [Fact]
    public void Content_xml_is_written_once_per_node_and_republished()
    {
        var db = ApplicationContext.Current.DatabaseContext.Database;
        // -1 makes the new node a root-level document.
        var id = _host.AddNode(NodeObjectTypes.Document, -1, "Home");
        // The cmsDocument row is what lets ContentService load the node as a published document.
        db.Execute("INSERT INTO cmsDocument (nodeId, published, documentUser, versionId, text, newest) VALUES (@0, 1, 0, @1, 'Home', 1)", id, System.Guid.NewGuid());
        var content = ApplicationContext.Current.Services.ContentService.GetById(id);

        UmbracoContentHelper.SaveContentXmlToDb(db, content);
        // Saving twice and counting one row shows that the second save updates the existing row
        // instead of inserting another.
        UmbracoContentHelper.SaveContentXmlToDb(db, content);
        Assert.Equal(1, db.ExecuteScalar<int>("SELECT COUNT(*) FROM cmsContentXml WHERE nodeId = @0", id));

        db.Execute("DELETE FROM cmsContentXml");
        // After every cmsContentXml row is deleted, a call with an empty type list still rebuilds
        // this node's XML.
        UmbracoContentHelper.UpdateContentXmlForDocumentTypes(new int[0]);
        Assert.Contains("nodeName=\"Home\"", db.Fetch<string>("SELECT xml FROM cmsContentXml WHERE nodeId = @0", id).Single());
    }

    [Fact]
    public void Cache_clearing_reaches_the_host_caches()
    {
        var cache = ApplicationContext.Current.ApplicationCache;
        cache.RuntimeCache.GetCacheItem<IDomain>("a", () => new Domain(), System.TimeSpan.FromMinutes(1));
        cache.RuntimeCache.GetCacheItem("b", () => "kept", System.TimeSpan.FromMinutes(1));
        cache.IsolatedRuntimeCache.GetOrCreateCache<IMacro>().GetCacheItem("m", () => "macro", System.TimeSpan.FromMinutes(1));

        // Domain entries are removed while the unrelated "b" entry stays. The null factory below
        // returns null only if "a" is gone.
        Umbraco.Courier.Persistence.CacheHelper.ClearDomainCache();
        Assert.Equal("kept", cache.RuntimeCache.GetCacheItem("b", () => "new", System.TimeSpan.FromMinutes(1)));
        Assert.Null(cache.RuntimeCache.GetCacheItem<IDomain>("a", () => null, System.TimeSpan.FromMinutes(1)));

        Umbraco.Courier.Persistence.CacheHelper.ClearMacroCache("any");
        // The macro cache is emptied whatever name is passed, so the factory value "again" is
        // returned.
        Assert.Equal("again", cache.IsolatedRuntimeCache.GetOrCreateCache<IMacro>().GetCacheItem("m", () => "again", System.TimeSpan.FromMinutes(1)));
    }

    private class Domain : IDomain { }
}
