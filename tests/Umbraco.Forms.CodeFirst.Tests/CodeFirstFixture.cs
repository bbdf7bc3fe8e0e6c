/*
 * Sets up the shared "codefirst" collection. The fixture empties the forms data folder and stores
 * an earlier shape of the Contact form, with two workflows, under ContactForm.Id. It then runs the
 * code-first synchronisation once. The classes below are what that synchronisation reads:
 * ContactForm and SurveyForm describe forms through Form, Field and FieldConditionRule attributes,
 * and the workflow classes describe workflows through Workflow attributes. SizesSource is the
 * prevalue source type that Survey's Size field names. SurveyForm and NotifyWorkflow record their
 * callbacks in static lists, so tests can see which records reached them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Umbraco.Core.IO;
using Umbraco.Forms.CodeFirst;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Data.Storage;
using Xunit;
using Record = Umbraco.Forms.Core.Record;

/// <summary>
/// The stand-in host on a temp database and an empty forms data folder, holding the form an earlier
/// version of ContactForm stored; then the synchronisation the module runs on the first request.
/// </summary>
public class CodeFirstFixture : HostFixture
{
    public CodeFirstFixture()
    {
        var data = IOHelper.MapPath("~/App_Data/UmbracoForms");
        // The folder is deleted recursively, so no form stored by an earlier run can be matched by
        // the synchronisation.
        if (Directory.Exists(data)) Directory.Delete(data, true);

        // The old form is stored before synchronising, so the synchronisation finds a stored form
        // with ContactForm's id and updates it rather than adding another.
        OldContact = StoreOldContact();
        UmbracoManager.SynchronizeIfNotSynchronized();
    }

    public Form OldContact { get; private set; }

    /// <summary>ContactForm as an earlier version stored it: fields Name and Obsolete, an old message,
    /// its Notify workflow on the wrong state and a code workflow it no longer lists.</summary>
    private static Form StoreOldContact()
    {
        var form = Form.Create();
        form.Id = ContactForm.Id;
        form.Name = "Contact (old)";
        form.MessageOnSubmit = "Old message";
        var page = Page.CreatePage();
        page.Caption = "Details";
        var fieldset = FieldSet.Create();
        fieldset.Caption = "About you";
        foreach (var caption in new[] { "Name", "Obsolete" })
        {
            var field = Field.Create();
            field.Caption = caption;
            // SortOrder takes the count before the add, so Name gets 0 and Obsolete gets 1.
            field.SortOrder = fieldset.Fields.Count;
            fieldset.Fields.Add(field);
        }
        page.FieldSets.Add(fieldset);
        form.Pages.Add(page);
        // InsertForm returns the stored form, and the workflows below are attached to its Id.
        using (var storage = new FormStorage()) form = storage.InsertForm(form, false);
        using (var storage = new WorkflowStorage())
        {
            // Notify is stored on Approved although its class says Submitted, and Stale is not in
            // ContactForm's Workflows. The synchronisation therefore has a state to correct and a
            // workflow to drop.
            storage.InsertWorkflow(form, new Workflow { Name = "Notify (old)", Form = form.Id, ExecutesOn = FormState.Approved, WorkflowTypeId = new NotifyWorkflow().Id });
            storage.InsertWorkflow(form, new Workflow { Name = "Stale", Form = form.Id, ExecutesOn = FormState.Submitted, WorkflowTypeId = new StaleWorkflow().Id });
        }
        // The form is read back so that OldContact carries the ids the store gave its page, fields
        // and workflows, which the tests compare after synchronising.
        using (var storage = new FormStorage()) return storage.GetForm(form.Id);
    }
}

[CollectionDefinition("codefirst")]
public class CodeFirstCollection : ICollectionFixture<CodeFirstFixture> { }

/// <summary>A form defined in code, stored before under its fixed id.</summary>
[Form("Contact", Id = "6f1d4c2a-0b8e-4e43-9d6f-2c3a5b7e9a10", MessageOnSubmit = "Thanks!", SendToPage = "1234", HideFieldValidationLabels = true, ManualApproval = true)]
public class ContactForm : FormBase
{
    /// <summary>
    /// The same id as in the Form attribute; the fixture stores the old form under it, and tests
    /// look the synchronised form up by it.
    /// </summary>
    public static readonly Guid Id = new Guid("6f1d4c2a-0b8e-4e43-9d6f-2c3a5b7e9a10");

    [Field("Details", "About you", Mandatory = true)]
    public string Name { get; set; }

    [Field("Details", "About you", "placeholder", "you@example.com", Caption = "E-mail", Regex = @"^\S+@\S+$")]
    public string Email { get; set; }

    /// <summary>
    /// A new list on each read, holding Notify and Archive (InactiveWorkflow) but not Stale.
    /// </summary>
    public override List<WorkflowBase> Workflows
    {
        get { return new List<WorkflowBase> { new NotifyWorkflow(), new InactiveWorkflow() }; }
    }
}

/// <summary>A form defined in code, new to the store (no id: found by name).</summary>
[Form("Survey")]
public class SurveyForm : FormBase
{
    /// <summary>
    /// Callbacks append here while locking the list itself. The list is shared by every test in the
    /// run, so tests check it with Contains.
    /// </summary>
    public static readonly List<string> Calls = new List<string>();

    [Field("Start", "You", Mandatory = true, DefaultValue = "anonymous")]
    public string Name { get; set; }

    [Field("Start", "You")]
    public int Age { get; set; }

    [Field("Start", "Taste", Caption = "Favourite colour", Prevalues = new[] { "Red", "Green" })]
    public string Colour { get; set; }

    /// <summary>
    /// Two rules on Size; the tests expect the stored rules to point at Colour's field id, then
    /// Name's.
    /// </summary>
    [Field("End", "Sizes", PrevalueSource = "Code sizes", EnableCondition = true, ConditionActionType = FieldConditionActionType.Hide)]
    [FieldConditionRule("Colour", FieldConditionRuleOperator.Is, "Red")]
    [FieldConditionRule("Name", FieldConditionRuleOperator.IsNot, "x")]
    public string Size { get; set; }

    public override List<WorkflowBase> Workflows
    {
        get { return new List<WorkflowBase> { new NotifyWorkflow() }; }
    }

    public override IEnumerable<Exception> Validate()
    {
        // An exception for the Name "bad" is what keeps that record from Submit and Approve in the
        // callback test.
        return Name == "bad" ? new[] { new Exception("Name must not be bad") } : new Exception[0];
    }

    public override void Submit() { lock (Calls) Calls.Add("submit " + Name + " " + Age + " " + Colour); }

    public override void Approve() { lock (Calls) Calls.Add("approve " + Name); }
}

[Workflow("Notify", FormState.Submitted)]
public class NotifyWorkflow : WorkflowBase
{
    /// <summary>
    /// The record id of each execution is collected here, across all forms, under a lock on the
    /// list.
    /// </summary>
    public static readonly List<Guid> Runs = new List<Guid>();

    public override WorkflowExecutionStatus Execute(Record record, RecordEventArgs e)
    {
        lock (Runs) Runs.Add(record.Id);
        return WorkflowExecutionStatus.Completed;
    }
}

[Workflow("Archive", FormState.Approved, Active = false)]
public class InactiveWorkflow : WorkflowBase
{
    public override WorkflowExecutionStatus Execute(Record record, RecordEventArgs e) { return WorkflowExecutionStatus.Completed; }
}

[Workflow("Stale", FormState.Submitted)]
public class StaleWorkflow : WorkflowBase
{
    public override WorkflowExecutionStatus Execute(Record record, RecordEventArgs e) { return WorkflowExecutionStatus.Completed; }
}

/// <summary>A prevalue source type defined in code.</summary>
[PrevalueSource("Code sizes")]
public class SizesSource : FieldPreValueSourceType
{
    /// <summary>
    /// The Id is fixed in the constructor, so every instance reports the same type id.
    /// </summary>
    public SizesSource() { Id = new Guid("0c6f1a3e-5d2b-4f8e-9a41-7b3c2d1e0f11"); Name = "Sizes"; }

    public override List<Exception> ValidateSettings() { return new List<Exception>(); }

    public override List<PreValue> GetPreValues(Field field)
    {
        // S, M and L get Id and SortOrder 0, 1 and 2 from their position in the array.
        return new[] { "S", "M", "L" }.Select((v, i) => new PreValue { Id = i, Value = v, SortOrder = i }).ToList();
    }
}
