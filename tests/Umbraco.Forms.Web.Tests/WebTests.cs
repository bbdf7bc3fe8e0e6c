/*
 * Runs the HTML export and the 6.0.0 migrations in the host that WebFixture starts. The export
 * test stores one form with an approved and a deleted record. It renders through RowsViewEngine,
 * so the output is one line of view path, column names and first values that shows which records a
 * filter keeps. The migration test runs every step up to 6.0.0 twice and checks that the data
 * moved once, the templates stayed and the macro exists only once.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Semver;
using Umbraco.Core;
using Umbraco.Core.IO;
using Umbraco.Core.Persistence.Migrations;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Web.Migrations;
using Umbraco.Forms.Web.Models.Backoffice;
using Umbraco.Forms.Web.Providers.Export;
using Umbraco.Web.Security;
using Xunit;
using Record = Umbraco.Forms.Core.Record;

/// <summary>The stand-in host; before it starts, the site root of the requests is the test folder (the web
/// configuration that MVC reads outside a host).</summary>
public class WebFixture : HostFixture
{
    /// <summary>
    /// A static constructor runs before any WebFixture instance is made, and so before its base
    /// constructor.
    /// </summary>
    static WebFixture()
    {
        AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
        AppDomain.CurrentDomain.SetData(".appVPath", "/");
    }
}

/// <summary>
/// One WebFixture serves all tests of this class.
/// </summary>
public class WebTests : IClassFixture<WebFixture>
{

    [Fact]
    public void HtmlExportRendersOneRowPerRecordOfTheFilter()
    {
        var form = Form.Create();
        form.Name = "Export " + Guid.NewGuid();
        var page = Page.CreatePage();
        var fieldset = FieldSet.Create();
        var field = Field.Create();
        field.Caption = "Name";
        fieldset.Fields.Add(field);
        page.FieldSets.Add(fieldset);
        form.Pages.Add(page);
        using (var forms = new FormStorage()) form = forms.InsertForm(form, false);
        using (var records = new RecordStorage())
            foreach (var name in new[] { "Ada", "Bob" })
            {
                var record = Record.Create();
                // Ada is Approved and Bob is Deleted, so the state filter below tells them apart.
                record.State = name == "Ada" ? FormState.Approved : FormState.Deleted;
                // The collection initializer adds the name to the Values list the RecordField
                // already holds.
                record.RecordFields[field.Id] = new RecordField { Key = Guid.NewGuid(), Record = record.Id, Field = field, Values = { name } };
                records.InsertRecord(record, form);
            }
        // A current request and UmbracoContext for the export to run under.
        var http = new HttpContext(new HttpRequest("", "http://localhost/umbraco/", ""), new HttpResponse(new StringWriter()));
        HttpContext.Current = http;
        Umbraco.Web.UmbracoContext.EnsureContext(new HttpContextWrapper(http), ApplicationContext.Current, new WebSecurity(new HttpContextWrapper(http), ApplicationContext.Current), true);
        // Only RowsViewEngine remains, so every partial renders as plain text that the asserts can
        // compare.
        ViewEngines.Engines.Clear();
        ViewEngines.Engines.Add(new RowsViewEngine());

        var html = new ExportToHtml().ExportForm(form);
        // ExportForm takes every record of the form: the path, the schema "Name", then Ada and
        // Bob.
        Assert.Equal("~/Views/Partials/Forms/Export/html.cshtml|Name|Ada|Bob", html);
        html = new ExportToHtml().ExportRecords(new RecordExportFilter { Form = form.Id, States = { FormState.Approved } });
        // Filtered to Approved, Bob drops out.
        Assert.Equal("~/Views/Partials/Forms/Export/html.cshtml|Name|Ada", html);
    }

    [Fact]
    public void SixZeroStepsMoveTheDataFolderAndAddTheMacroOnce()
    {
        var oldData = IOHelper.MapPath("~/App_Plugins/UmbracoForms/Data");
        if (Directory.Exists(oldData)) Directory.Delete(oldData, true);
        // An old-layout data folder with one form file and one template file.
        Directory.CreateDirectory(Path.Combine(oldData, "forms"));
        Directory.CreateDirectory(Path.Combine(oldData, "templates"));
        File.WriteAllText(Path.Combine(oldData, "forms", "f.json"), "{}");
        File.WriteAllText(Path.Combine(oldData, "templates", "t.ucf"), "<form/>");
        var services = ApplicationContext.Current.Services;
        // Running from 0.0.0 to 6.0.0 under the "UmbracoForms" product selects every step up to
        // 6.0.0.
        var runner = new MigrationRunner(services.MigrationEntryService, ApplicationContext.Current.ProfilingLogger.Logger, new SemVersion(0, 0, 0), SemVersion.Parse("6.0.0", SemVersionStyles.Strict), "UmbracoForms");

        runner.Execute(ApplicationContext.Current.DatabaseContext.Database);
        // A second run must not add another macro or move anything again.
        runner.Execute(ApplicationContext.Current.DatabaseContext.Database);

        Assert.True(File.Exists(IOHelper.MapPath("~/App_Data/UmbracoForms/Data/forms/f.json")));
        Assert.False(File.Exists(Path.Combine(oldData, "forms", "f.json")));
        // Templates stay in the old folder and are not copied to the new one.
        Assert.True(File.Exists(Path.Combine(oldData, "templates", "t.ucf")));
        Assert.False(Directory.Exists(IOHelper.MapPath("~/App_Data/UmbracoForms/Data/templates")));
        Assert.Equal(1, ApplicationContext.Current.DatabaseContext.Database.ExecuteScalar<int>("SELECT COUNT(*) FROM cmsMacro WHERE macroAlias = @0", "renderUmbracoForm"));
        // The macro carries three parameters.
        Assert.Equal(3, services.MacroService.GetByAlias("renderUmbracoForm").Properties.Count);

        // A start with several entries of the current version runs nothing.
        Assert.True(services.MigrationEntryService.GetAll("UmbracoForms").Count() >= 2);
        ((IApplicationEventHandler)new MigrationEvents()).OnApplicationStarted(null, ApplicationContext.Current);
        // The template file is still in place, so no step ran again.
        Assert.True(File.Exists(Path.Combine(oldData, "templates", "t.ucf")));
    }

    /// <summary>Renders a partial as its path, the schema and the first value of each result, joined by "|".</summary>
    private class RowsViewEngine : IViewEngine
    {
        /// <summary>
        /// Every partial name gets a view that writes that name; FindView returns null because only
        /// partials are used.
        /// </summary>
        public ViewEngineResult FindPartialView(ControllerContext controllerContext, string partialViewName, bool useCache)
        {
            return new ViewEngineResult(new RowsView { Path = partialViewName }, this);
        }
        public ViewEngineResult FindView(ControllerContext controllerContext, string viewName, string masterName, bool useCache) { return null; }
        public void ReleaseView(ControllerContext controllerContext, IView view) { }
    }

    private class RowsView : IView
    {
        public string Path;
        public void Render(ViewContext viewContext, TextWriter writer)
        {
            // The cast expects the export's model to be an EntrySearchResultCollection.
            var model = (EntrySearchResultCollection)viewContext.ViewData.Model;
            // Only the first field of each result is written.
            writer.Write(string.Join("|", new[] { Path }.Concat(model.Schema).Concat(model.Results.Select(r => r.Fields[0]))));
        }
    }
}
