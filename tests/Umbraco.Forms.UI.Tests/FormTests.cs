/*
 * Tests creating, deleting and copying forms through the back-office create dialog handler and
 * FormStorage. The handler returns the new form's edit URL, and the guid in its query is read back
 * to load the stored form.
 */
using System;
using System.Linq;
using umbraco.presentation.create;
using Umbraco.Forms.Core;
using Umbraco.Forms.Data;
using Umbraco.Forms.Data.Storage;
using Xunit;

[Collection("ui")]
public class FormTests
{
    public static Form Stored(Guid id) { using (var s = new FormStorage()) return s.GetForm(id); }

    /// <summary>
    /// Takes all the text after "guid=" as the id, so guid must be the last query value.
    /// </summary>
    private static Guid IdOf(string url) { return new Guid(url.Substring(url.IndexOf("guid=") + 5)); }

    [Fact]
    public void CreateDialogMakesABlankFormAndDeleteRemovesIt()
    {
        UiFixture.Request("/umbraco/create.aspx", "nodeType=forms");
        var url = dialogHandler_temp.Create("forms", 0, "Blank");
        Assert.StartsWith("plugins/umbracoContour/editForm.aspx?guid=", url);
        var blank = Stored(IdOf(url));
        Assert.Equal("Blank", blank.Name);
        // A blank form gets one page holding a single fieldset.
        Assert.Single(blank.Pages[0].FieldSets);

        dialogHandler_temp.Delete("forms", blank.Id.ToString());
        using (var s = new FormStorage()) Assert.DoesNotContain(s.GetAllForms(), f => f.Id == blank.Id);
    }

    [Fact]
    public void ACopyOfAStoredFormIsInsertedWithFreshIds()
    {
        // as the create task inserts a template's copy: only the form id is new, the parts keep the template's ids
        var template = ImportExportHelper.ImportFormFromXml(ImportExportHelper.ExportFormToXml(Stored(TestForms.Contact().Id)), false, "");
        template.Id = Guid.NewGuid();
        // The rule object is kept from before the insert; afterwards it must point at the copy's
        // first field, so InsertForm rewrites the condition to the new field ids.
        var rule = template.AllFields[1].Condition.Rules[0];
        Form copy;
        using (var s = new FormStorage()) copy = s.InsertForm(template, false);
        var original = Stored(TestForms.LastContact);
        // The copy shares no field id with the form it was exported from.
        Assert.Empty(copy.AllFields.Select(f => f.Id).Intersect(original.AllFields.Select(f => f.Id)));
        Assert.NotEqual(original.Pages[0].Id, copy.Pages[0].Id);
        Assert.Equal(copy.AllFields[0].Id, rule.Field);
    }
}
