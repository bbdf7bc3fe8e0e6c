/*
 * Stores two workflows on one form, one for Submitted and one for Approved, and renames one. It
 * then checks that the Workflows web service deletes that one by id while the other stays.
 */
using System;
using System.Linq;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Data.Storage;
using Xunit;

[Collection("ui")]
public class WorkflowTests
{
    [Fact]
    public void WorkflowsAreKeptPerStateAndTheScriptServiceDeletesOne()
    {
        var form = TestForms.Contact();
        Workflow submitted, approved;
        using (var s = new WorkflowStorage())
        {
            submitted = s.InsertWorkflow(new Workflow { Name = "Mail", Form = form.Id, ExecutesOn = FormState.Submitted, Active = true, WorkflowTypeId = new Guid("E96BADD7-05BE-4978-B8D9-B3D733DE70A5") });
            approved = s.InsertWorkflow(new Workflow { Name = "Later", Form = form.Id, ExecutesOn = FormState.Approved, Active = true, WorkflowTypeId = new Guid("E96BADD7-05BE-4978-B8D9-B3D733DE70A5") });
            submitted.Name = "Mail me";
            s.UpdateWorkflow(submitted);
            // Filtering by ExecutesOn leaves out the Approved workflow and shows that the rename
            // was stored.
            Assert.Equal(new[] { "Mail me" }, s.GetAllWorkFlows(FormTests.Stored(form.Id)).Where(w => w.ExecutesOn == FormState.Submitted).Select(w => w.Name));
        }

        // The service takes the id as a string and returns true once the workflow is deleted.
        Assert.True(new UmbracoContour.Webservices.Workflows().DeleteWorkflow(submitted.Id.ToString()));
        using (var s = new WorkflowStorage())
            Assert.Equal(new[] { approved.Id }, s.GetAllWorkFlows(FormTests.Stored(form.Id)).Select(w => w.Id));
    }
}
