/*
 * Tests the designer's Save web service end to end. The test builds designer markup for a stored
 * contact form as a string, points HttpContext.Current at the service path, calls Save, then reads
 * the stored form back to check what was rebuilt. The three Save calls run in sequence, and each
 * later pass relies on ids stored by the earlier one. Finally it checks that the editor draws the
 * same prevalue markup for a bare dropdown as for the saved one.
 */
using System;
using System.Linq;
using Umbraco.Forms.Core;
using Xunit;

[Collection("ui")]
public class DesignerTests
{
    /// <summary>The designer markup of EditForm.ascx for a field (rel = stored id; none for a new field).</summary>
    private static string Field(string rel, string caption, Guid type, bool mandatory, string regex, string inner)
    {
        // The rel attribute is left out when rel is null, which makes the field new.
        // fieldenablecondition is "true" only when the inner markup contains a conditionrule, as
        // in the Colour field below, and mandatory true becomes "true".
        return "<div class=\"field\"" + (rel == null ? "" : " rel=\"" + rel + "\"") + " fieldcaption=\"" + caption + "\" fieldtype=\"" + type +
            "\" fieldmandatory=\"" + mandatory.ToString().ToLower() + "\" fieldregex=\"" + regex + "\" fieldenablecondition=\"" + (inner.Contains("conditionrule") ? "true" : "false") +
            "\" fieldconditionactiontype=\"1\" fieldconditionlogictype=\"1\">" + inner + "</div>";
    }

    [Fact]
    public void SaveRebuildsTheFormFromTheDesignerMarkup()
    {
        var form = TestForms.Contact();
        // Name keeps its stored id through the rel attribute, so Save must update it rather than
        // add a field.
        var name = form.AllFields[0];
        var page = form.Pages[0];
        var fieldset = page.FieldSets[0];
        // Name renamed and given a regex, Comment removed, a second page with a dropdown (prevalues, condition on Name)
        var design =
            "<div class=\"page\" rel=\"" + page.Id + "\"><span class=\"pagename\">First</span><div class=\"fieldset\" rel=\"" + fieldset.Id + "\"><span class=\"fieldsetname\">Click to edit</span>" +
            Field(name.Id.ToString(), "Your name", TestForms.TextField, true, "^[A-Z].*", "") + "</div></div>" +
            "<div class=\"page\"><span class=\"pagename\">Second</span><div class=\"fieldset\"><span class=\"fieldsetname\">More</span>" +
            Field(null, "Colour", TestForms.DropDown, false, "", "<div class=\"fieldprevalues\" type=\"\"><div class=\"prevalue\">Red</div><div class=\"prevalue\">Blue</div></div>" +
                "<div class=\"conditionrule\" field=\"" + name.Id + "\" operator=\"0\">Bob</div>") + "</div></div>";
        // This must run before Save, since it sets HttpContext.Current to a back-office request
        // for the service path.
        UiFixture.Request("/umbraco/plugins/umbracoContour/Designer.asmx/Save");

        // The page target "1042" is passed as a string and is expected back as the number 1042.
        Assert.True(new UmbracoContour.Webservices.Designer().Save(form.Id.ToString(), "Designed", true, "Thanks", "1042", "{0} needed", "{0} invalid",
            false, false, design, 1, "*", false, true));

        var saved = FormTests.Stored(form.Id);
        Assert.Equal("Designed", saved.Name);
        Assert.Equal(1042, saved.GoToPageOnSubmit);
        Assert.Equal(new[] { "First", "Second" }, saved.Pages.Select(p => p.Caption));
        // The placeholder caption "Click to edit" is expected to be stored as an empty caption.
        Assert.Equal("", saved.Pages[0].FieldSets[0].Caption);
        Assert.Equal(new[] { "Your name", "Colour" }, saved.AllFields.Select(f => f.Caption));
        Assert.Equal(name.Id, saved.AllFields[0].Id);
        Assert.Equal("^[A-Z].*", saved.AllFields[0].RegEx);
        var colour = saved.AllFields[1];
        // Colour had no rel, so it must be stored with a freshly generated id.
        Assert.NotEqual(Guid.Empty, colour.Id);
        Assert.Equal(new[] { "Red", "Blue" }, colour.PreValues.Select(v => v.Value));
        Assert.True(colour.Condition.Enabled);
        // fieldconditionactiontype="1" from Field is expected to map to Hide.
        Assert.Equal(FieldConditionActionType.Hide, colour.Condition.ActionType);
        Assert.Equal(name.Id, colour.Condition.Rules.Single().Field);
        Assert.Equal("Bob", colour.Condition.Rules.Single().Value);

        // an XPath target replaces the page id
        Assert.True(new UmbracoContour.Webservices.Designer().Save(form.Id.ToString(), "Designed", true, "Thanks", "//page", "", "", false, false, design, 1, "*", false, true));
        saved = FormTests.Stored(form.Id);
        // A non-numeric target leaves GoToPageOnSubmit at 0 and is stored as XPathOnSubmit
        // instead.
        Assert.Equal(0, saved.GoToPageOnSubmit);
        Assert.Equal("//page", saved.XPathOnSubmit);

        // saved again with its values reordered, one dropped and one added: exactly those, in that order, each with an id
        colour = saved.AllFields[1];
        var blue = colour.PreValues[1];
        // Adding rel makes this pass update Colour. Blue keeps its id through rel, Red is dropped,
        // and Green has no rel, so it is new.
        design = design.Replace("<div class=\"field\" fieldcaption=\"Colour\"", "<div class=\"field\" rel=\"" + colour.Id + "\" fieldcaption=\"Colour\"")
            .Replace("<div class=\"prevalue\">Red</div><div class=\"prevalue\">Blue</div>", "<div class=\"prevalue\" rel=\"" + blue.Id + "\">Blue</div><div class=\"prevalue\">Green</div>");
        Assert.True(new UmbracoContour.Webservices.Designer().Save(form.Id.ToString(), "Designed", true, "Thanks", "", "", "", false, false, design, 1, "*", false, true));
        var values = FormTests.Stored(form.Id).AllFields[1].PreValues;
        Assert.Equal(new[] { "Blue", "Green" }, values.Select(v => v.Value));
        Assert.Equal(blue.Id, values[0].Id);
        // Green has no stored id, so Save must assign one.
        Assert.False(string.IsNullOrEmpty((string)values[1].Id));

        // a dropdown without a prevalue source (imported from another site) is drawn as one with none
        var editor = new Umbraco.Forms.UI.Usercontrols.EditForm();
        // Only a type id is set here, with no prevalues.
        var imported = new Field { FieldTypeId = TestForms.DropDown };
        Assert.Equal(editor.GetPrevalueAttributes(colour), editor.GetPrevalueAttributes(imported));
        Assert.Equal(editor.PreValueEdit(colour), editor.PreValueEdit(imported));
    }
}
