/*
 * Runs the restore controller through one whole run against the fixture's fresh database and
 * checks that its answers change as rows are written straight into the database with SQL. The
 * class fixture shares one host, database and temp folder, so the steps depend on their order.
 * Readiness is read while the site is empty. The infrastructure marker is created and a restore is
 * started. Only then are document types and a published page inserted, so readiness flips and a
 * second restore is refused.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Results;
using Training.AutoDeploy;
using Umbraco.Core;
using Umbraco.Core.Models;
using Umbraco.Deploy;
using Xunit;

public class RestoreContentTests : IClassFixture<HostFixture>
{
    private readonly HostFixture _host;
    public RestoreContentTests(HostFixture host) { _host = host; }

    /// <summary>
    /// Each call gets a new controller with a request and a configuration, so its actions can build
    /// HTTP responses.
    /// </summary>
    private static RestoreContentController Controller()
    {
        return new RestoreContentController { Request = new HttpRequestMessage(), Configuration = new HttpConfiguration() };
    }

    private static void Execute(string sql, params object[] args) { ApplicationContext.Current.DatabaseContext.Database.Execute(sql, args); }

    [Fact]
    public async Task Answers_follow_the_host_data_through_a_restore()
    {
        // The startup scan built the deploy module, whose worker is idle.
        Assert.NotNull(DeployComponent.Environment);
        Assert.IsType<OkResult>(Controller().IsBusy());

        var before = Controller().IsReady("admin@localhost");
        Assert.True(before.HasUser);
        Assert.False(before.HasContent);
        Assert.False(before.HasInfrastructure);
        Assert.False(Controller().IsReady("nobody@localhost").HasUser);

        // Few content types: the marker file for the schema deployment is created.
        Directory.CreateDirectory(Umbraco.Core.IO.IOHelper.MapPath("/data"));
        // The marker is removed first, so the existence check below proves that this call created
        // it and that it was not left by an earlier run.
        File.Delete(Umbraco.Core.IO.IOHelper.MapPath("/data/deploy"));
        Assert.Equal(HttpStatusCode.OK, Controller().DeployInfrastructure().StatusCode);
        Assert.True(File.Exists(Umbraco.Core.IO.IOHelper.MapPath("/data/deploy")));

        // An empty site starts a restore; the source cannot be reached, so the worker ends idle again.
        var started = Controller().RestoreFromBaseLine();
        Assert.Equal(HttpStatusCode.OK, started.StatusCode);
        Assert.Contains("WorkItemId", await started.Content.ReadAsStringAsync());
        // The restore runs on the background worker, so this polls for up to 300 × 100 ms, about
        // 30 seconds, until the worker reports it is no longer busy.
        for (var i = 0; i < 300 && DeployComponent.Environment.Worker.Busy; i++) Thread.Sleep(100);
        Assert.False(DeployComponent.Environment.Worker.Busy);

        // Four document types and a published root page.
        for (var i = 0; i < 4; i++)
        {
            var typeId = _host.AddNode(NodeObjectTypes.DocumentType, -1, "Type " + i);
            Execute("INSERT INTO cmsContentType (nodeId, alias) VALUES (@0, @1)", typeId, "type" + i);
        }
        var page = _host.AddNode(NodeObjectTypes.Document, -1, "Home");
        // Pairs the page node with a cmsDocument row that marks it published and newest, with a
        // fresh version id.
        Execute("INSERT INTO cmsDocument (nodeId, published, documentUser, versionId, text, newest) VALUES (@0, 1, 0, @1, 'Home', 1)", page, Guid.NewGuid());

        var after = Controller().IsReady("admin@localhost");
        Assert.True(after.HasContent);
        Assert.True(after.HasInfrastructure);
        // Once content exists, a second restore request is answered with a 500 instead of being
        // started.
        Assert.Equal(HttpStatusCode.InternalServerError, Controller().RestoreFromBaseLine().StatusCode);
    }
}
