/*
 * Tests the back-office entries pages on forms set to manual approval. Entries are submitted
 * through RecordService. They are listed by running the records viewer's XML through the grid's
 * XSLT into JSON. They are changed by calling private handlers of the Records and RecordActions
 * web service pages through reflection. Submitted entries wait for approval; approving one moves
 * it to the Approved list and deleting the other removes it from the waiting list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml;
using Newtonsoft.Json.Linq;
using Umbraco.Core.IO;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Services;
using Umbraco.Forms.Data;
using Umbraco.Forms.Data.Storage;
using Xunit;
using Record = Umbraco.Forms.Core.Record;

[Collection("ui")]
public class EntriesTests
{
    /// <summary>A submitted entry of the form with the given name (manual approval: it waits for approval).</summary>
    private static Record Submit(Form form, string name)
    {
        // Sets the current request that the service runs under.
        UiFixture.Request("/umbraco/plugins/umbracoContour/previewFormDialog.aspx");
        using (var service = new RecordService(form, false))
        {
            service.Open(false);
            var field = form.AllFields[0];
            // The value is set on the opened record, and its field row is inserted by hand before
            // Submit.
            service.Record.RecordFields[field.Id] = new RecordField { Field = field, Key = Guid.NewGuid(), Record = service.Record.Id, Values = new List<object> { name } };
            using (var fields = new RecordFieldStorage()) fields.InsertRecordField(service.Record.RecordFields[field.Id]);
            // With ManualApproval on, Submit leaves the record WaitingForApproval, which the grid
            // queries rely on.
            service.Submit();
            return service.Record;
        }
    }

    /// <summary>Calls a private step of a back-office page (a Page cannot be made outside the site: the instance is
    /// made without its constructor).</summary>
    private static object Call<TPage>(string method, params object[] args)
    {
        // GetUninitializedObject runs no constructor or field initializer, so the invoked method
        // can rely only on its arguments and on static state.
        var page = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(TPage));
        return typeof(TPage).GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(page, args);
    }

    /// <summary>The grid's JSON as Records.aspx makes it: the records viewer's page through the grid's XSLT.</summary>
    private static JObject Grid(Form form, FormState state)
    {
        HttpContext.Current = null; // outside the site the XSLT reads the plain configuration
        XmlNode records;
        using (var viewer = new RecordsViewer())
            records = viewer.GetPagedXmlRecords(0, 10, -1, Sorting.DESC, form, new List<FormState> { state }, DateTime.Now.AddDays(-1), new XmlDocument());
        // The form's own XML is passed to the stylesheet as a node-set parameter named "form".
        var parameters = new Dictionary<string, object> { { "form", form.ToXml(new XmlDocument()).CreateNavigator().Select(".") } };
        return JObject.Parse(XsltHelper.TransformXML(records, IOHelper.MapPath("~/umbraco/plugins/umbracoContour/xslt/datatables_json.xslt"), parameters));
    }

    [Fact]
    public void EntriesAreListedThroughTheGridXsltAndApprovedOrDeleted()
    {
        var form = TestForms.Contact();
        form.ManualApproval = true;
        using (var s = new FormStorage()) s.UpdateForm(form);
        var ann = Submit(form, "Ann");
        var bob = Submit(form, "Bob \"B\"");

        var grid = Grid(form, FormState.WaitingForApproval);
        // Both waiting entries are counted.
        Assert.Equal(2, (int)grid["iTotalRecords"]);
        var row = grid["aaData"].Single(r => (string)r[0] == bob.Id.ToString());
        // Seven cells are five fixed columns plus one for each of the two fields: cell 0 is the
        // id, cell 1 the state and cell 5 the Name value.
        Assert.Equal(5 + 2, row.Count());
        Assert.Equal("WaitingForApproval", (string)row[1]);
        // The quotes in the name pass through the XSLT as valid JSON and read back unchanged.
        Assert.Equal("Bob \"B\"", (string)row[5]);

        // Records.aspx?mode=approve / mode=delete
        Call<Umbraco.Forms.UI.Webservices.Records>("ApproveRecord", ann.Id);
        Call<Umbraco.Forms.UI.Webservices.Records>("DeleteRecord", bob.Id);
        // Only Ann is approved, and Bob is gone from the waiting list as well.
        Assert.Equal(new[] { ann.Id.ToString() }, Grid(form, FormState.Approved)["aaData"].Select(r => (string)r[0]));
        Assert.Empty(Grid(form, FormState.WaitingForApproval)["aaData"]);
    }

    [Fact]
    public void RecordActionRunsOnTheEntry()
    {
        var form = TestForms.Contact();
        form.ManualApproval = true;
        using (var s = new FormStorage()) s.UpdateForm(form);
        var entry = Submit(form, "Cy");
        // The id of the record action this test runs on the entry.
        var approve = "cb126b72-9011-11df-a4ee-0800200c9a66";

        // RecordActions.aspx?form=&action=&record=
        var status = Call<Umbraco.Forms.UI.Webservices.RecordActions>("ExecuteSingleRecordAction", form.Id, entry.Id, new Guid(approve));

        // The action completes and the entry moves from waiting to Approved.
        Assert.Equal(RecordActionStatus.Completed, status);
        using (var records = new RecordStorage()) Assert.Equal(FormState.Approved, records.GetRecord(entry.Id).State);
    }
}
