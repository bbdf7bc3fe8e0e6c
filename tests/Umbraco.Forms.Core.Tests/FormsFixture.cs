using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Umbraco.Core.IO;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Attributes;
using Umbraco.Forms.Core.Enums;
using Xunit;
using Record = Umbraco.Forms.Core.Record;

/// <summary>The stand-in host on a temp database (the forms tables made by the core's startup) and an empty forms data folder.</summary>
public class FormsFixture : HostFixture
{
    public FormsFixture()
    {
        var data = IOHelper.MapPath("~/App_Data/UmbracoForms");
        if (Directory.Exists(data)) Directory.Delete(data, true);
    }

    /// <summary>A stored two-page form: page 1 "Name" (mandatory text), page 2 "Comment" (shown when Name is "x").</summary>
    public Form NewForm(bool manualApproval = false)
    {
        var form = Form.Create();
        form.Name = "Contact " + Guid.NewGuid();
        form.ManualApproval = manualApproval;
        foreach (var caption in new[] { "Name", "Comment" })
        {
            var page = Page.CreatePage();
            page.SortOrder = form.Pages.Count;
            var fieldset = FieldSet.Create();
            var field = Field.Create();
            field.Caption = caption;
            field.FieldTypeId = TestTextField.TypeId;
            field.Mandatory = caption == "Name";
            fieldset.Fields.Add(field);
            page.FieldSets.Add(fieldset);
            form.Pages.Add(page);
        }
        var comment = form.AllFields[1];
        comment.Condition = new FieldCondition { Field = comment.Id, Enabled = true, ActionType = FieldConditionActionType.Show, LogicType = FieldConditionLogicType.Any };
        comment.Condition.Rules.Add(new FieldConditionRule { Id = Guid.NewGuid(), Field = form.AllFields[0].Id, Operator = FieldConditionRuleOperator.Is, Value = "x" });
        comment.PreValues.Add(new PreValue { Id = "1", Value = "one", SortOrder = 1 });
        using (var storage = new Umbraco.Forms.Data.Storage.FormStorage()) return storage.InsertForm(form, false);
    }
}

[CollectionDefinition("forms")]
public class FormsCollection : ICollectionFixture<FormsFixture> { }

/// <summary>A field type plug-in of the tests (text box).</summary>
public class TestTextField : FieldType
{
    public static readonly Guid TypeId = new Guid("5b0f8c3e-0d3c-4a57-9a35-3b7e2b8c1a01");
    public TestTextField() { Id = TypeId; Name = "Test text"; DataType = FieldDataType.Text; }
}

/// <summary>A workflow type plug-in of the tests: records which workflows ran, with their loaded setting.</summary>
public class RecordingWorkflow : WorkflowType
{
    public static readonly Guid TypeId = new Guid("5b0f8c3e-0d3c-4a57-9a35-3b7e2b8c1a02");
    public static readonly List<string> Runs = new List<string>();
    public RecordingWorkflow() { Id = TypeId; Name = "Recording"; }

    [Setting("Message")]
    public string Message { get; set; }

    public override List<Exception> ValidateSettings() { return new List<Exception>(); }

    public override WorkflowExecutionStatus Execute(Record record, RecordEventArgs e)
    {
        lock (Runs) Runs.Add(Workflow.Name + ":" + e.State + ":" + Message);
        return WorkflowExecutionStatus.Completed;
    }
}
