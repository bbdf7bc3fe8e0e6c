/*
 * Renders back-office trees of the "contour" app as JSON and checks their nodes. In the forms
 * tree, plain forms sit at the root next to an Archive node and folders taken from name prefixes,
 * and each form has Workflows and Entries children. The security tree lists section users, and an
 * exported form imports as a new form with its workflows.
 */
using System;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Data;
using Umbraco.Forms.Data.Storage;
using Umbraco.Web.BackOffice;
using Xunit;

[Collection("ui")]
public class TreeTests
{
    /// <summary>
    /// Sets a tree.aspx request with the app, the tree type and any extra query, finds the tree
    /// registered under that alias, renders it and returns its "nodes" array.
    /// </summary>
    private static JToken Nodes(string query, string tree = "forms")
    {
        UiFixture.Request("/umbraco/tree.aspx", "app=contour&treeType=" + tree + query);
        var entry = Registry.Trees("contour").Single(t => (string)t.Attribute("alias") == tree);
        return JObject.FromObject(TreePage.Render(Registry.CreateTree(entry), false))["nodes"];
    }

    [Fact]
    public void FormsTreeListsFoldersAndArchivedFormsApart()
    {
        var plain = TestForms.Contact();
        var filed = TestForms.Contact();
        // The part before "/" becomes a folder, and the form is listed only inside it.
        filed.Name = "Letters/" + filed.Name;
        var archived = TestForms.Contact();
        archived.Archived = true;
        using (var s = new FormStorage()) { s.UpdateForm(filed); s.UpdateForm(archived); }

        var root = Nodes("");
        // Archive is the first root node.
        Assert.Equal("Archive", (string)root[0]["text"]);
        Assert.Contains(root, n => (string)n["text"] == "Letters");
        Assert.Contains(root, n => (string)n["id"] == plain.Id.ToString());
        // Archived and foldered forms are both absent from the root.
        Assert.DoesNotContain(root, n => (string)n["id"] == archived.Id.ToString() || (string)n["id"] == filed.Id.ToString());
        Assert.Contains(Nodes("&folder=Letters"), n => (string)n["id"] == filed.Id.ToString());
        Assert.Contains(Nodes("&archive=true"), n => (string)n["id"] == archived.Id.ToString());

        var children = Nodes("&form=" + plain.Id).Select(n => (string)n["text"]).ToList();
        // A form's children come in this order: Workflows, then Entries.
        Assert.Equal(new[] { "Workflows", "Entries" }, children);
    }

    [Fact]
    public void SecurityTreeListsTheOtherUsersOfTheSection()
    {
        // the seeded editor (id 1) holds the section; the administrator is not listed
        var users = Nodes("", "formsecurity");
        Assert.Equal(new[] { "1" }, users.Select(n => (string)n["id"]));
        // Each user node opens the forms security dialog with that user's id.
        Assert.Equal("javascript:openFormsSecurity('1');", (string)users[0]["action"]);
    }

    [Fact]
    public void ExportedFormImportsAsANewFormWithItsWorkflows()
    {
        var form = TestForms.Contact();
        using (var w = new WorkflowStorage())
            w.InsertWorkflow(new Workflow { Name = "Mail", Form = form.Id, ExecutesOn = FormState.Submitted, Active = true, WorkflowTypeId = new Guid("E96BADD7-05BE-4978-B8D9-B3D733DE70A5") });

        // exportForm.aspx writes this document; importForm.aspx reads it back with insert = true
        var ucf = ImportExportHelper.ExportFormToXml(FormTests.Stored(form.Id));
        // With insert set to true, the import is stored as a new form with a new id.
        var imported = ImportExportHelper.ImportFormFromXml(ucf, true, "");

        Assert.NotEqual(form.Id, imported.Id);
        var stored = FormTests.Stored(imported.Id);
        Assert.Equal(form.AllFields.Select(f => f.Caption), stored.AllFields.Select(f => f.Caption));
        // The imported condition rule points at the imported Name field, not the exported one.
        Assert.Equal(stored.AllFields[0].Id, stored.AllFields[1].Condition.Rules[0].Field);
        using (var w = new WorkflowStorage()) Assert.Equal(new[] { "Mail" }, w.GetAllWorkFlows(stored).Select(x => x.Name));
    }
}
