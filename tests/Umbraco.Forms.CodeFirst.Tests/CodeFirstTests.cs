/*
 * Checks what the fixture's single synchronisation left in the store, and how records submitted to
 * a synchronised form reach the form class. The synchronisation tests read Survey and Contact back
 * through FormStorage and WorkflowStorage, then compare them with the attributes and with the ids
 * of the old stored Contact. The record tests submit through RecordService page by page and read
 * the static call lists. The web.config test writes a minimal file and constructs the application
 * class twice. It then checks the module entries and that the second construction leaves the file
 * as the first wrote it.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.UI.WebControls;
using System.Xml;
using Umbraco.Forms.CodeFirst;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Services;
using Umbraco.Forms.Data.Storage;
using Xunit;
using Record = Umbraco.Forms.Core.Record;

[Collection("codefirst")]
public class SynchronisationTests
{
    /// <summary>
    /// The field type id that every synchronised Survey field is expected to carry, the int Age
    /// included.
    /// </summary>
    private static readonly Guid TextfieldId = new Guid("3F92E01B-29E2-4a30-BF33-9DF5580ED52C");
    private readonly CodeFirstFixture _host;
    public SynchronisationTests(CodeFirstFixture host) { _host = host; }

    [Fact]
    public void FormDefinedInCodeIsCreatedWithItsWorkflowsAndPrevalueSources()
    {
        // Survey's attribute has no id, so the form is looked up by name.
        var form = new FormStorage().GetForm("Survey");

        Assert.Equal(new[] { "Start", "End" }, form.Pages.Select(p => p.Caption));
        Assert.Equal(new[] { "You", "Taste" }, form.Pages[0].FieldSets.Select(f => f.Caption));
        Assert.Equal(new[] { "Name", "Age", "Favourite colour", "Size" }, form.AllFields.Select(f => f.Caption));
        Assert.All(form.AllFields, f => Assert.Equal(TextfieldId, f.FieldTypeId));
        var name = form.AllFields[0];
        Assert.True(name.Mandatory);
        Assert.Equal("anonymous", name.Settings.Single(s => s.Key == "DefaultValue").Value);
        var colour = form.AllFields[2];
        // Colour lists its own Prevalues, so it is expected on the default source that holds them;
        // Size names "Code sizes" and gets that stored source instead.
        Assert.Equal(FieldPreValueSource.DefaultSourceId, colour.PreValueSourceId);
        Assert.Equal(new[] { "Red", "Green" }, colour.PreValues.Select(p => p.Value));

        var size = form.AllFields[3];
        var source = new PrevalueSourceStorage().GetPrevalueSource(size.PreValueSourceId);
        Assert.Equal("Code sizes", source.Name);
        Assert.IsType<SizesSource>(source.Type);
        Assert.True(size.Condition.Enabled);
        Assert.Equal(FieldConditionActionType.Hide, size.Condition.ActionType);
        // The rules come out in attribute order, Colour then Name, each given as the synchronised
        // field's id.
        Assert.Equal(new[] { colour.Id, name.Id }, size.Condition.Rules.Select(r => r.Field));

        var workflow = new WorkflowStorage().GetAllWorkFlows(form).Single();
        Assert.Equal("Notify", workflow.Name);
        Assert.Equal(FormState.Submitted, workflow.ExecutesOn);
        Assert.True(workflow.Active);
        Assert.IsType<NotifyWorkflow>(workflow.Type);
    }

    [Fact]
    public void StoredFormOfTheClassIsUpdatedKeepingTheIdsOfItsRemainingParts()
    {
        var old = _host.OldContact;
        var form = new FormStorage().GetForm(ContactForm.Id);

        Assert.Equal("Contact", form.Name);
        Assert.Equal("Thanks!", form.MessageOnSubmit);
        // SendToPage "1234" is stored as the integer page id 1234.
        Assert.Equal(1234, form.GoToPageOnSubmit);
        Assert.True(form.HideFieldValidation);
        Assert.True(form.ManualApproval);
        Assert.Equal(new[] { "Name", "E-mail" }, form.AllFields.Select(f => f.Caption));
        // The page and the remaining Name field keep their stored ids, while Obsolete is gone and
        // E-mail is new.
        Assert.Equal(old.Pages[0].Id, form.Pages[0].Id);
        Assert.Equal(old.AllFields[0].Id, form.AllFields[0].Id);
        var email = form.AllFields[1];
        Assert.Equal(@"^\S+@\S+$", email.RegEx);
        Assert.Equal("you@example.com", email.Settings.Single(s => s.Key == "placeholder").Value);

        var workflows = new WorkflowStorage().GetAllWorkFlows(form);
        Assert.Equal(new[] { "Notify", "Archive" }, workflows.Select(w => w.Name));
        // Notify keeps the workflow id stored with the old form while its state moves from
        // Approved to Submitted; Archive is stored inactive on Approved, as its attribute says.
        Assert.Equal(old.WorkflowIds[0], workflows[0].Id);
        Assert.Equal(FormState.Submitted, workflows[0].ExecutesOn);
        Assert.False(workflows[1].Active);
        Assert.Equal(FormState.Approved, workflows[1].ExecutesOn);
    }

    [Fact]
    public void SynchronisationRunsOncePerApplication()
    {
        using (var storage = new FormStorage())
        {
            var form = storage.GetForm("Survey");
            form.XPathOnSubmit = "//edited";
            storage.UpdateForm(form);

            // The synchronisation already ran in the fixture constructor, so this second call must
            // not overwrite the edit, and the edited XPathOnSubmit is read back.
            UmbracoManager.SynchronizeIfNotSynchronized();

            Assert.Equal("//edited", storage.GetForm("Survey").XPathOnSubmit);
        }
    }
}

[Collection("codefirst")]
public class RecordCallbackTests
{
    private readonly CodeFirstFixture _host;
    public RecordCallbackTests(CodeFirstFixture host) { _host = host; }

    /// <summary>
    /// Fills each page's editors and calls NextPage after each page, as a visitor would, then
    /// returns the record the service built. Values are given in AllFields order and matched by
    /// field id; for Survey, "Ann", "42", "Red", "M" fill Name, Age, Colour and Size.
    /// </summary>
    private static Record Submit(Form form, params string[] values)
    {
        var service = new RecordService(form, false);
        service.Open(false);
        var fields = form.AllFields;
        foreach (var page in form.Pages)
        {
            foreach (var field in page.FieldSets.SelectMany(f => f.Fields))
            {
                field.FieldType.Rendered = true;
                ((TextBox)field.FieldType.Editor).Text = values[fields.FindIndex(f => f.Id == field.Id)];
            }
            service.NextPage();
        }
        return service.Record;
    }

    [Fact]
    public void SubmittedAndApprovedRecordsReachTheFormClassWithTheirValues()
    {
        var form = new FormStorage().GetForm("Survey");

        var record = Submit(form, "Ann", "42", "Red", "M");

        // Calls and Runs are shared by every test in the collection, so the checks use Contains
        // rather than exact lists.
        Assert.Contains("submit Ann 42 Red", SurveyForm.Calls);
        Assert.Contains("approve Ann", SurveyForm.Calls);
        Assert.Contains(record.Id, NotifyWorkflow.Runs);
    }

    [Fact]
    public void RecordTheClassFindsInvalidIsNotPassedOn()
    {
        var form = new FormStorage().GetForm("Survey");

        var record = Submit(form, "bad", "1", "Green", "S");

        // The record still ends up Approved in storage; only the calls into SurveyForm are
        // withheld when Validate returns an error.
        Assert.Equal(FormState.Approved, new RecordStorage().GetRecord(record.Id).State);
        Assert.DoesNotContain(SurveyForm.Calls, c => c.StartsWith("submit bad") || c.StartsWith("approve bad"));
    }
}

[Collection("codefirst")]
public class WebConfigTests
{
    [Fact]
    public void ApplicationStartRegistersTheSynchronisingModuleOnce()
    {
        var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web.config");
        // A minimal file with an empty system.web gives the application start the sections to add
        // the module entries to.
        File.WriteAllText(path, "<?xml version=\"1.0\"?>\n<configuration>\n  <system.web>\n  </system.web>\n</configuration>\n");
        try
        {
            new ContourFormBuilderApplicationBase();
            var written = File.ReadAllText(path);
            // The second construction must find the entries already present and leave the file
            // text unchanged.
            new ContourFormBuilderApplicationBase();

            Assert.Equal(written, File.ReadAllText(path));
            var doc = new XmlDocument();
            doc.Load(path);
            const string type = "Umbraco.Forms.CodeFirst.ContourFormBuilderHttpModule, Umbraco.Forms.CodeFirst";
            Assert.Equal(type, doc.SelectSingleNode("/configuration/system.web/httpModules/add[@name='ContourFormBuilderHttpModule']/@type").Value);
            Assert.Equal(type, doc.SelectSingleNode("/configuration/system.webServer/modules/add[@name='ContourFormBuilderHttpModule']/@type").Value);
            // The registered type name must resolve to a loadable type.
            Assert.NotNull(Type.GetType(type));
        }
        finally
        {
            // The written web.config is removed even when an assertion fails, so it cannot reach
            // other tests.
            File.Delete(path);
        }
    }
}
