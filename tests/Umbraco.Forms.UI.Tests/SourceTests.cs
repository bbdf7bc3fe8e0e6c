/*
 * Checks that the create dialog handler refuses to delete a prevalue source or data source while a
 * stored form uses it. The refusal throws ArgumentException and leaves the source stored, and an
 * unused prevalue source is deleted.
 */
using System;
using System.Linq;
using umbraco.presentation.create;
using Umbraco.Forms.Core;
using Umbraco.Forms.Data.Storage;
using Xunit;

[Collection("ui")]
public class SourceTests
{
    private static Guid IdOf(string url) { return new Guid(url.Substring(url.IndexOf("guid=") + 5)); }

    [Fact]
    public void PrevalueSourceInUseIsNotDeletedAnUnusedOneIs()
    {
        UiFixture.Request("/umbraco/create.aspx", "nodeType=prevaluesources");
        var id = IdOf(dialogHandler_temp.Create("prevaluesources", 0, "Sizes"));
        var form = TestForms.Contact();
        var field = form.AllFields[0];
        field.FieldTypeId = TestForms.DropDown;
        // Linking the field to the new source and storing the form puts the source in use.
        field.PreValueSourceId = id;
        using (var s = new FormStorage()) s.UpdateForm(form);

        Assert.Throws<ArgumentException>(() => dialogHandler_temp.Delete("prevaluesources", id.ToString()));
        using (var s = new PrevalueSourceStorage()) Assert.Equal("Sizes", s.GetPrevalueSource(id).Name);

        // Guid.Empty clears the link, so once the form is stored again the source counts as
        // unused.
        field.PreValueSourceId = Guid.Empty;
        using (var s = new FormStorage()) s.UpdateForm(form);
        dialogHandler_temp.Delete("prevaluesources", id.ToString());
        using (var s = new PrevalueSourceStorage()) Assert.DoesNotContain(s.GetAllPrevalueSources(), p => p.Id == id);
    }

    [Fact]
    public void DataSourceInUseIsNotDeleted()
    {
        UiFixture.Request("/umbraco/create.aspx", "nodeType=datasources");
        var id = IdOf(dialogHandler_temp.Create("datasources", 0, "Nodes"));
        var form = TestForms.Contact();
        // The form's DataSource refers to the new data source, which blocks its deletion.
        form.DataSource = id;
        using (var s = new FormStorage()) s.UpdateForm(form);

        Assert.Throws<ArgumentException>(() => dialogHandler_temp.Delete("datasources", id.ToString()));
        using (var s = new DataSourceStorage()) Assert.Equal("Nodes", s.GetDataSource(id).Name);
    }
}
