/*
 * Tests the forms engine against the shared FormsFixture. Because all classes share the "forms"
 * collection, they use one database and the static RecordingWorkflow.Runs list. Tests that check
 * workflow runs tag workflow names with a prefix of their own form id, then filter Runs by it.
 * DefinitionTests cover storage of forms, workflows, sources and import. RecordTests drive
 * RecordService page by page through submission, approval, resume and edit. RecordsViewerTests
 * cover XML listing, paging, state filtering and XSLT.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.UI.WebControls;
using System.Xml;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Services;
using Umbraco.Forms.Data;
using Umbraco.Forms.Data.Storage;
using Xunit;
using Record = Umbraco.Forms.Core.Record;

[Collection("forms")]
public class DefinitionTests
{
    private readonly FormsFixture _host;
    /// <summary>
    /// xUnit injects the one fixture instance created for the collection.
    /// </summary>
    public DefinitionTests(FormsFixture host) { _host = host; }

    [Fact]
    public void FormIsStoredReadUpdatedAndDeletedWithItsParts()
    {
        var created = _host.NewForm();
        using (var storage = new FormStorage())
        {
            // The form is re-read so the checks cover what storage returns, not the object NewForm
            // built.
            var form = storage.GetForm(created.Id);
            Assert.Equal(new[] { "Name", "Comment" }, form.AllFields.Select(f => f.Caption));
            // The aliases asserted here are the captions in lower case: "Name" becomes "name".
            Assert.Equal(new[] { "name", "comment" }, form.AllFields.Select(f => f.Alias));
            var rule = form.AllFields[1].Condition.Rules.Single();
            Assert.True(form.AllFields[1].Condition.Enabled);
            Assert.Equal(form.AllFields[0].Id, rule.Field);
            Assert.Equal("one", form.AllFields[1].PreValues.Single().Value);
            // Inserting a form is expected to give user "0" full security on it.
            Assert.True(new UserFormSecurityStorage().GetUserFormSecurity("0", form.Id).Single().SecurityType == FormSecurityType.Full);
            Assert.Equal("Comment", new FieldStorage().GetField(form.AllFields[1].Id).Caption);

            form.Archived = true;
            storage.UpdateForm(form);
            // Archived forms appear only when GetAllForms is asked to include them.
            Assert.Contains(storage.GetAllForms(true), f => f.Id == form.Id);
            Assert.DoesNotContain(storage.GetAllForms(false), f => f.Id == form.Id);

            // Removing the second page leaves the stored form with one page.
            new PageStorage().DeletePage(storage.GetForm(form.Id).Pages[1]);
            Assert.Single(storage.GetForm(form.Id).Pages);

            storage.DeleteForm(form);
            Assert.DoesNotContain(storage.GetAllForms(), f => f.Id == form.Id);
            // Once deleted, reading the form is expected to throw NullReferenceException.
            Assert.Throws<NullReferenceException>(() => storage.GetForm(form.Id));
        }
    }

    [Fact]
    public void WorkflowsPrevalueSourcesAndDataSourcesAreKept()
    {
        var form = _host.NewForm();
        using (var workflows = new WorkflowStorage())
        {
            var w = Workflow.Create();
            // The "Message" setting is what RecordingWorkflow later receives through its
            // [Setting("Message")] property.
            w.Name = "wf"; w.Form = form.Id; w.WorkflowTypeId = RecordingWorkflow.TypeId; w.Settings["Message"] = "hi";
            workflows.InsertWorkflow(w);
            var stored = new FormStorage().GetForm(form.Id);
            // Inserting a workflow adds its id to the stored form's WorkflowIds; deleting it
            // removes the id again.
            Assert.Equal(new[] { w.Id }, stored.WorkflowIds);
            Assert.Equal("hi", workflows.GetActiveWorkFlows(stored, FormState.Submitted).Single().Settings["Message"]);
            Assert.IsType<RecordingWorkflow>(workflows.GetWorkflow(w.Id).Type);
            workflows.DeleteWorkflow(w);
            Assert.Empty(new FormStorage().GetForm(form.Id).WorkflowIds);
            Assert.Null(workflows.GetWorkflow(w.Id));
        }
        using (var sources = new PrevalueSourceStorage())
        {
            // The collection initializer adds the entry to the Settings dictionary the object
            // already holds.
            var source = sources.InsertPrevalueSource(new FieldPreValueSource { Name = "Colours", Settings = { { "TextFile", "a.txt" } } });
            source.Name = "Colors";
            sources.UpdatePreValueSource(source);
            Assert.Equal("Colors", sources.GetPrevalueSource(source.Id).Name);
            Assert.Contains(sources.GetAllPrevalueSources(), s => s.Id == source.Id);
            sources.DeletePrevalueSource(source);
            Assert.Null(sources.GetPrevalueSource(source.Id));
        }
        using (var dataSources = new DataSourceStorage())
        {
            var ds = dataSources.InsertDataSource(new FormDataSource { Name = "Nodes", Settings = { { "DocType", "1" } } });
            ds.Name = "Pages";
            dataSources.UpdateDataSource(ds);
            Assert.Equal("Pages", dataSources.GetDataSource(ds.Id).Name);
            dataSources.DeleteDataSource(ds);
            Assert.DoesNotContain(dataSources.GetAllDataSources(), d => d.Id == ds.Id);
        }
    }

    [Fact]
    public void ImportWithInsertGivesFreshIdsAndRewritesRuleFields()
    {
        var form = _host.NewForm();
        var doc = ImportExportHelper.ExportFormToXml(new FormStorage().GetForm(form.Id));
        // The true argument makes the import insert a new form rather than overwrite the exported
        // one.
        var imported = ImportExportHelper.ImportFormFromXml(doc, true, "");
        var stored = new FormStorage().GetForm(imported.Id);
        Assert.NotEqual(form.Id, stored.Id);
        Assert.Empty(stored.AllFields.Select(f => f.Id).Intersect(form.AllFields.Select(f => f.Id)));
        // After import, the rule on Comment points at the new id of Name, so the condition still
        // refers to a field inside the copy.
        Assert.Equal(stored.AllFields[0].Id, stored.AllFields[1].Condition.Rules.Single().Field);
        Assert.Equal("x", stored.AllFields[1].Condition.Rules.Single().Value);
    }
}

[Collection("forms")]
public class RecordTests
{
    private readonly FormsFixture _host;
    public RecordTests(FormsFixture host) { _host = host; }

    /// <summary>
    /// Each value goes into the single field of the current page before NextPage, so two values
    /// walk the two-page form through to submission.
    /// </summary>
    internal static Record Submit(Form form, params string[] values)
    {
        var service = new RecordService(form, false);
        service.Open(false);
        foreach (var value in values)
        {
            var field = service.CurrentPage.FieldSets[0].Fields[0];
            field.FieldType.Rendered = true;
            ((TextBox)field.FieldType.Editor).Text = value;
            service.NextPage();
        }
        return service.Record;
    }

    private static void AddWorkflow(Form form, string name, FormState state, int sortOrder, bool active = true)
    {
        using (var storage = new WorkflowStorage())
        {
            var w = new Workflow { Name = name, Form = form.Id, ExecutesOn = state, SortOrder = sortOrder, WorkflowTypeId = RecordingWorkflow.TypeId };
            w.Settings["Message"] = name.ToLower();
            // Once the store holds any workflow, the form is re-read so it carries the ids added
            // by earlier calls; otherwise the passed form is used.
            storage.InsertWorkflow(storage.GetAllWorkFlows().Any() ? new FormStorage().GetForm(form.Id) : form, w);
            // Deactivation is applied by an update after the insert.
            if (!active) { w.Active = false; storage.UpdateWorkflow(w); }
        }
    }

    [Fact]
    public void TwoPageSubmitStoresRecordWithValuesAndRunsWorkflowsPerStateInSortOrder()
    {
        var form = _host.NewForm();
        // A tag is the first six hex digits of the form id. With tag "3f2a9c", workflow "3f2a9cB"
        // records "3f2a9cB:Submitted:3f2a9cb".
        var tag = form.Id.ToString("N").Substring(0, 6);
        // The workflows are inserted out of order, so the run order asserted below comes from
        // SortOrder. "Off" is inactive, and C runs on Approved.
        AddWorkflow(form, tag + "B", FormState.Submitted, 2);
        AddWorkflow(form, tag + "A", FormState.Submitted, 1);
        AddWorkflow(form, tag + "C", FormState.Approved, 0);
        AddWorkflow(form, tag + "Off", FormState.Submitted, 0, active: false);
        // The form is reloaded so it carries all four workflow ids.
        form = new FormStorage().GetForm(form.Id);

        var record = Submit(form, "Ann", "Hello");

        var stored = new RecordStorage().GetRecord(record.Id);
        // Without manual approval, the record passes Submitted and ends Approved, and both states'
        // workflows run.
        Assert.Equal(FormState.Approved, stored.State);
        Assert.Equal(new[] { "Ann", "Hello" }, form.AllFields.Select(f => stored.GetRecordField(f.Id).ValuesAsString()));
        Assert.Equal("Name", stored.GetRecordField(form.AllFields[0].Id).Field.Caption);
        // The expected runs are A (sort order 1), then B (2), then C on approval; inactive "Off"
        // never runs.
        Assert.Equal(new[] { tag + "A:Submitted:" + tag.ToLower() + "a", tag + "B:Submitted:" + tag.ToLower() + "b", tag + "C:Approved:" + tag.ToLower() + "c" },
            RecordingWorkflow.Runs.Where(r => r.StartsWith(tag)).ToArray());
        Assert.Equal(form.Id, new FormStorage().GetFormFromRecordId(record.Id).Id);
    }

    [Fact]
    public void ManualApprovalLeavesRecordWaitingUntilApprovedAndDeleteRemovesIt()
    {
        var form = _host.NewForm(manualApproval: true);
        var tag = form.Id.ToString("N").Substring(0, 6);
        AddWorkflow(form, tag + "Ap", FormState.Approved, 0);
        form = new FormStorage().GetForm(form.Id);

        // The empty second value is accepted because only Name is mandatory.
        var record = Submit(form, "Bob", "");
        // Manual approval stops the record at WaitingForApproval, so its Approved workflow has not
        // run yet.
        Assert.Equal(FormState.WaitingForApproval, new RecordStorage().GetRecord(record.Id).State);
        Assert.DoesNotContain(RecordingWorkflow.Runs, r => r.StartsWith(tag));

        new RecordService(form, false).Approve(new RecordStorage().GetRecord(record.Id), form);
        Assert.Equal(FormState.Approved, new RecordStorage().GetRecord(record.Id).State);
        Assert.Contains(RecordingWorkflow.Runs, r => r.StartsWith(tag + "Ap:Approved"));

        new RecordService(form, false).Delete(new RecordStorage().GetRecord(record.Id), form);
        // Reading a deleted record gives back a record whose Id is Guid.Empty.
        Assert.Equal(Guid.Empty, new RecordStorage().GetRecord(record.Id).Id);
    }

    [Fact]
    public void ResumeRestoresStoredValuesOnThePageReached()
    {
        var form = _host.NewForm();
        var service = new RecordService(form, false);
        service.Open(false);
        var name = service.CurrentPage.FieldSets[0].Fields[0];
        name.FieldType.Rendered = true;
        ((TextBox)name.FieldType.Editor).Text = "Cy";
        // Only page 1 is filled and advanced, so the record is stored PartiallySubmitted with page
        // 2 as its current page.
        service.NextPage();

        var stored = new RecordStorage().GetRecord(service.Record.Id);
        Assert.Equal(FormState.PartiallySubmitted, stored.State);
        var resumed = new RecordService(stored, false);
        // Resume returns to the stored page, here the last one, and loads the stored values into
        // the form's fields.
        resumed.Resume();
        Assert.True(resumed.OnLastPage);
        Assert.Equal("Cy", resumed.Form.AllFields[0].Values.Single());
    }

    [Fact]
    public void EditModeReopensAnApprovedEntryAndSubmitsItInPlaceWithoutSubmittedWorkflows()
    {
        var form = _host.NewForm();
        var tag = form.Id.ToString("N").Substring(0, 6);
        AddWorkflow(form, tag, FormState.Submitted, 0);
        form = new FormStorage().GetForm(form.Id);
        var record = Submit(form, "Ann", "Hello");

        var edit = new RecordService(new RecordStorage().GetRecord(record.Id), false) { EditMode = true };
        // With EditMode, Resume(0) reopens the approved record at the first page and sets it back
        // to PartiallySubmitted.
        edit.Resume(0);
        var reopened = new RecordStorage().GetRecord(record.Id);
        Assert.Equal(FormState.PartiallySubmitted, reopened.State);
        Assert.Equal(form.Pages[0].Id, reopened.CurrentPage);
        foreach (var value in new[] { "Bo", "Hi" })
        {
            var field = edit.CurrentPage.FieldSets[0].Fields[0];
            field.FieldType.Rendered = true;
            ((TextBox)field.FieldType.Editor).Text = value;
            edit.NextPage();
        }

        // Single() shows the edit updated the existing record instead of adding a second one.
        var stored = new RecordStorage().GetAllRecords(form.Id).Single();
        Assert.Equal(FormState.Approved, stored.State);
        Assert.Equal("Bo", stored.GetRecordField(form.AllFields[0].Id).ValuesAsString());
        // The Submitted workflow ran once, for the first submission only; the edited resubmission
        // did not run it again.
        Assert.Single(RecordingWorkflow.Runs, r => r.StartsWith(tag));
    }
}

[Collection("forms")]
public class RecordsViewerTests
{
    private readonly FormsFixture _host;
    public RecordsViewerTests(FormsFixture host) { _host = host; }

    [Fact]
    public void RecordsXmlPagesSortsFiltersAndTransforms()
    {
        var form = _host.NewForm();
        // Each submission is followed by a pause of more than a second, so the three records get
        // distinct creation times and a stable order.
        var ids = new[] { "r1", "r2", "r3" }.Select(v => { var r = RecordTests.Submit(form, v, ""); System.Threading.Thread.Sleep(1100); return r.Id; }).ToList();
        // A cutoff one day back keeps all three records inside the date filter.
        var since = DateTime.Now.AddDays(-1);
        using (var viewer = new RecordsViewer())
        {
            var all = viewer.GetXmlRecords(form, new XmlDocument());
            var records = XmlHelper.XmlToRecords(all);
            // GetXmlRecords lists newest first: r3, r2, r1.
            Assert.Equal(ids.AsEnumerable().Reverse(), records.Select(r => r.Id));
            Assert.Equal("r3", records[0].RecordFields.Values.OrderBy(f => f.Field.SortOrder).First().ValuesAsString());

            // In ascending order (r1, r2, r3), arguments (1, 1) yield r2 and (2, 2) yield only r3,
            // while totalRecords stays 3.
            var page = viewer.GetPagedXmlRecords(1, 1, -1, Sorting.ascending, form, null, since, new XmlDocument());
            Assert.Equal("3", page.Attributes["totalRecords"].Value);
            Assert.Equal(new[] { ids[1] }, XmlHelper.XmlToRecords(page).Select(r => r.Id));
            Assert.Equal(new[] { ids[2] }, XmlHelper.XmlToRecords(viewer.GetPagedXmlRecords(2, 2, -1, Sorting.ascending, form, null, since, new XmlDocument())).Select(r => r.Id));

            // Nothing is waiting for approval because this form has no manual approval.
            Assert.Empty(XmlHelper.XmlToRecords(viewer.GetXmlRecords(form, -1, new System.Collections.Generic.List<FormState> { FormState.WaitingForApproval }, new XmlDocument())));
            Assert.Equal(2, viewer.GetRecords(2, 0, form).Count);
            // Newest first, pages of two are (r3, r2) and (r1), so page index 1 holds r1 alone.
            Assert.Equal(new[] { ids[0] }, viewer.GetRecords(2, 1, form).Select(r => r.Id));

            var xslt = Path.Combine(_host.Folder, "count.xslt");
            // The stylesheet counts uformrecord elements in its "records" parameter; the result of
            // "count=3" shows the transform passes all three records there.
            File.WriteAllText(xslt, "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:output method=\"text\"/>" +
                "<xsl:param name=\"records\"/><xsl:template match=\"/\">count=<xsl:value-of select=\"count($records//uformrecord)\"/></xsl:template></xsl:stylesheet>");
            Assert.Equal("count=3", XsltHelper.TransformXML(viewer.GetXmlRecords(form, new XmlDocument()), xslt, null));
        }
        // The library call's current node has one child per record of the form.
        Assert.Equal(3, ((System.Xml.IHasXmlNode)Umbraco.Forms.Library.GetRecordsFromForm(form.Id.ToString()).Current).GetNode().ChildNodes.Count);
    }
}
