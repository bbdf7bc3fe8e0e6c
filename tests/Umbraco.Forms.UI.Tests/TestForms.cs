/*
 * Builds and stores the one-page Contact form that the UI tests share, and records its id for
 * tests that reload it.
 */
using System;
using Umbraco.Forms.Core;
using Umbraco.Forms.Data.Storage;

/// <summary>Forms the tests store.</summary>
public static class TestForms
{
    public static readonly Guid TextField = new Guid("3F92E01B-29E2-4a30-BF33-9DF5580ED52C");
    public static readonly Guid DropDown = new Guid("0DD29D42-A6A5-11DE-A2F2-222256D89593");
    /// <summary>
    /// Each Contact call overwrites LastContact, so it holds only the most recently stored form's
    /// id.
    /// </summary>
    public static Guid LastContact;

    /// <summary>One page: Name (mandatory text) and Comment (text, shown when Name is "x").</summary>
    public static Form Contact()
    {
        var form = Form.Create();
        form.Name = "Contact " + Guid.NewGuid();
        var page = Page.CreatePage();
        var fieldset = FieldSet.Create();
        foreach (var caption in new[] { "Name", "Comment" })
        {
            var field = Field.Create();
            // Ids are set before the insert so that the condition rule below can refer to the Name
            // field.
            field.Id = Guid.NewGuid();
            field.Caption = caption;
            field.FieldTypeId = TextField;
            field.Mandatory = caption == "Name";
            // SortOrder follows insertion order: 0 for Name, 1 for Comment.
            field.SortOrder = fieldset.Fields.Count;
            fieldset.Fields.Add(field);
        }
        page.FieldSets.Add(fieldset);
        form.Pages.Add(page);
        var comment = form.AllFields[1];
        comment.Condition = new FieldCondition { Field = comment.Id, Enabled = true };
        comment.Condition.Rules.Add(new FieldConditionRule { Id = Guid.NewGuid(), Field = form.AllFields[0].Id, Operator = FieldConditionRuleOperator.Is, Value = "x" });
        // InsertForm returns the stored form, which replaces the local one.
        using (var storage = new FormStorage()) form = storage.InsertForm(form, false);
        LastContact = form.Id;
        return form;
    }
}
