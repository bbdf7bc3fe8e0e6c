/*
 * Drives the MVC form controller through a stored two-page form. A GET opens a partially submitted
 * record on step one. Each valid POST stores the step's values and moves on, and the last step
 * leaves the record Approved. Every test builds its own form from the shared fixture and a fresh
 * request, because MvcFixture.Request replaces HttpContext.Current, which the controller, record
 * saver and resolvers run under. Further tests cover the saver with and without local storage,
 * prevalue lists, view resolution and dynamic record lookups.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Umbraco.Core.IO;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Mvc.BusinessLogic;
using Umbraco.Forms.Mvc.DynamicObjects;
using Umbraco.Forms.Mvc.Models;
using Xunit;
using Record = Umbraco.Forms.Core.Record;

[Collection("mvc")]
public class FormRenderTests
{
    /// <summary>
    /// The "mvc" collection fixture is shared by all tests in the collection; it cleared the forms
    /// data folder once and creates each test's form.
    /// </summary>
    private readonly MvcFixture _host;
    public FormRenderTests(MvcFixture host) { _host = host; }

    /// <summary>
    /// Posts one step with the given values as the request's query string and returns the model
    /// that the controller hands to its partial view; the cast expects a PartialViewResult.
    /// </summary>
    private static FormViewModel Post(Form form, FormViewModel model, NameValueCollection values)
    {
        var controller = MvcFixture.Controller(MvcFixture.Request(values), form.Id.ToString());
        var result = (PartialViewResult)controller.ContourForm(model, true);
        // Guards that IsValid agrees with the per-key error lists, so a test may check either one.
        Assert.Equal(controller.ModelState.IsValid, controller.ModelState.All(m => m.Value.Errors.Count == 0));
        return (FormViewModel)result.Model;
    }

    [Fact]
    public void GetBuildsStepOneAndOpensARecord()
    {
        var form = _host.NewForm();
        var controller = MvcFixture.Controller(MvcFixture.Request(), form.Id.ToString());
        var result = controller.ContourForm();

        var model = (FormViewModel)result.Model;
        Assert.Equal("~/App_Plugins/UmbracoForms/Views/Form.cshtml", result.ViewName);
        Assert.Equal(1, model.FormStep);
        Assert.True(model.IsFirstPage);
        Assert.Equal("First Name", model.FieldSets.Single().Fields.Single().Name);
        // The GET already stores a record for this form, in PartiallySubmitted state, before any
        // value is posted.
        Assert.Equal(FormState.PartiallySubmitted, new RecordStorage().GetAllRecords(form.Id).Single().State);
    }

    [Fact]
    public void MissingMandatoryValueReturnsTheStepWithItsError()
    {
        var form = _host.NewForm();
        var first = form.AllFields[0].Id.ToString();
        // The mandatory "First Name" field is posted empty, so validation of step one fails.
        var controller = MvcFixture.Controller(MvcFixture.Request(new NameValueCollection { { first, "" } }), form.Id.ToString());

        var model = (FormViewModel)((PartialViewResult)controller.ContourForm(new FormViewModel { FormId = form.Id, FormStep = 1 }, true)).Model;

        // The form's RequiredErrorMessage "{0} is required" gets the caption "First Name" in {0},
        // and the error is filed under the field's id.
        Assert.Equal("First Name is required", controller.ModelState[first].Errors.Single().ErrorMessage);
        Assert.Equal(1, model.FormStep);
        // The failing first-step post stores no record for this new form.
        Assert.Empty(new RecordStorage().GetAllRecords(form.Id));
    }

    [Fact]
    public void TwoStepPostStoresTheRecordAndSubmitsOnTheLastStep()
    {
        var form = _host.NewForm();
        var first = form.AllFields[0].Id;
        var comment = form.AllFields[1].Id;

        // A valid first name moves the form to step two and stores a partially submitted record;
        // its id must be posted back with the next step.
        var step2 = Post(form, new FormViewModel { FormId = form.Id, FormStep = 1 }, new NameValueCollection { { first.ToString(), "Ada" } });
        Assert.Equal(2, step2.FormStep);
        Assert.Equal(FormState.PartiallySubmitted, new RecordStorage().GetRecord(new Guid(step2.RecordId)).State);

        // Posting the RecordId continues the same record instead of opening a new one.
        var done = Post(form, new FormViewModel { FormId = form.Id, FormStep = 2, RecordId = step2.RecordId }, new NameValueCollection { { comment.ToString(), "Hello, world" } });
        Assert.True(done.SubmitHandled);
        Assert.Equal(step2.RecordId, done.RecordId);
        var record = new RecordStorage().GetRecord(new Guid(done.RecordId));
        Assert.Equal(FormState.Approved, record.State);
        // 1050 is the Id of the node the fixture puts in ViewData["UmbracoNode"].
        Assert.Equal(1050, record.UmbracoPageId);
        Assert.Equal("Ada", record.GetRecordField(first).ValuesAsString());
        // The comma in the posted text stays inside one value.
        Assert.Equal(new object[] { "Hello, world" }, record.GetRecordField(comment).Values);
        // MessageOnSubmit is "Thanks {first_name}"; the placeholder takes the value of the "First
        // Name" field from the submitted record.
        Assert.Equal("Thanks Ada", StringHelper.ParsePlaceHolders(null, done.Record, done.Form.MessageOnSubmit));
    }

    [Fact]
    public void FieldModelListsTheValuesOfAStoredPrevalueSource()
    {
        // The two values are saved into a generated file, the source's TextFile setting points at
        // it, and the source is stored so a field can refer to it by id.
        var storage = new Umbraco.Forms.Core.Data.PrevalueSourceStorage.PreValueTextFileStorage();
        var path = storage.GenerateFilePath("sizes.txt", Guid.NewGuid());
        storage.SaveValuesIntoFile(new System.Collections.Generic.List<string> { "Small", "Large" }, path);
        var source = new FieldPreValueSource { FieldPreValueSourceTypeId = new Guid("35C2053E-CBF7-4793-B27C-6E97B7671A2D") };
        source.Settings["TextFile"] = path;
        using (var sources = new PrevalueSourceStorage()) sources.InsertPrevalueSource(source);

        var model = new Umbraco.Forms.MVC.Models.FieldViewModel { Field = new Field { PreValueSourceId = source.Id } };

        // PreValues loads the source through the field's PreValueSourceId and keeps the file's
        // order.
        Assert.Equal(new[] { "Small", "Large" }, model.PreValues.Select(v => v.Value));
    }

    [Fact]
    public void PreviousClickedGoesBackWithTheStoredValues()
    {
        var form = _host.NewForm();
        var step2 = Post(form, new FormViewModel { FormId = form.Id, FormStep = 1 }, new NameValueCollection { { form.AllFields[0].Id.ToString(), "Ada" } });

        // PreviousClicked is set and nothing is posted, so the controller goes back one step
        // instead of submitting.
        var back = Post(form, new FormViewModel { FormId = form.Id, FormStep = 2, RecordId = step2.RecordId, PreviousClicked = "Previous" }, new NameValueCollection());

        Assert.Equal(1, back.FormStep);
        Assert.False(back.SubmitHandled);
        // Step one is refilled from the stored record, so "Ada" comes back as the field's
        // RecordValues.
        Assert.Equal(new object[] { "Ada" }, back.FieldSets.Single().Fields.Single().RecordValues);
        // Going back does not change the record's state.
        Assert.Equal(FormState.PartiallySubmitted, new RecordStorage().GetRecord(new Guid(back.RecordId)).State);
    }

    [Fact]
    public void SaverStoresTheStepOrKeepsItInTheSessionWithoutLocalStorage()
    {
        var stored = _host.NewForm();
        var http = MvcFixture.Request(new NameValueCollection { { stored.AllFields[0].Id.ToString(), "Ada" } });
        var context = new ControllerContext(http, new RouteData(), new Umbraco.Forms.Mvc.Controllers.FormRenderController());
        // A null record id starts a new record for the stored form.
        var saved = FormRecordSaver.HandleContourFormSubmitWithoutRSStorage(stored.Id, null, 1, 1050, context, false, true);
        Assert.Equal("Ada", new RecordStorage().GetRecord(saved.RecordId).GetRecordField(stored.AllFields[0].Id).ValuesAsString());
        // With local storage the record goes to RecordStorage and the session key
        // "currentContourRecord" stays empty.
        Assert.Null(http.Session["currentContourRecord"]);

        var unstored = _host.NewForm(storeRecordsLocally: false);
        http = MvcFixture.Request(new NameValueCollection { { unstored.AllFields[0].Id.ToString(), "Bob" } });
        context = new ControllerContext(http, new RouteData(), new Umbraco.Forms.Mvc.Controllers.FormRenderController());
        saved = FormRecordSaver.HandleContourFormSubmitWithoutRSStorage(unstored.Id, null, 1, 1050, context, false, false);
        // Without local storage nothing reaches RecordStorage; the record lives only in the
        // session.
        Assert.Empty(new RecordStorage().GetAllRecords(unstored.Id));
        var inSession = (Record)http.Session["currentContourRecord"];
        Assert.Equal(saved.RecordId, inSession.Id);
        Assert.Equal("Bob", inSession.GetRecordField(unstored.AllFields[0].Id).ValuesAsString());

        // A step posted after the session lost its record starts a new one.
        http = MvcFixture.Request(new NameValueCollection { { unstored.AllFields[0].Id.ToString(), "Cy" } });
        context = new ControllerContext(http, new RouteData(), new Umbraco.Forms.Mvc.Controllers.FormRenderController());
        // The earlier id is passed, but the new request has an empty session, so that record
        // cannot be found.
        var again = FormRecordSaver.HandleContourFormSubmitWithoutRSStorage(unstored.Id, saved.RecordId.ToString(), 1, 1050, context, false, false);
        Assert.NotEqual(saved.RecordId, again.RecordId);
        Assert.Equal("Cy", ((Record)http.Session["currentContourRecord"]).GetRecordField(unstored.AllFields[0].Id).ValuesAsString());
    }

    [Fact]
    public void ResolversPreferTheFormsOwnViews()
    {
        var form = _host.NewForm();
        // Called only to set HttpContext.Current; the resolvers take no context argument.
        MvcFixture.Request();
        // Without a per-form folder the shared views are used, and field type "Textfield" maps to
        // Fieldtype.textfield.cshtml in lower case.
        Assert.Equal("~/App_Plugins/UmbracoForms/Views/Fieldtype.textfield.cshtml", FieldViewResolver.GetFieldView(form.Id, "Textfield", "First Name"));
        Assert.Equal("~/App_Plugins/UmbracoForms/Views/Script.cshtml", FormViewResolver.GetScriptView(form.Id));

        // A folder named by the form id under Views/Forms overrides the shared views for that form
        // alone.
        var folder = IOHelper.MapPath("~/App_Plugins/UmbracoForms/Views/Forms/" + form.Id);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "Fieldtype.textfield.cshtml"), "");
        File.WriteAllText(Path.Combine(folder, "Script.cshtml"), "");
        Assert.Equal("~/App_Plugins/UmbracoForms/Views/Forms/" + form.Id + "/Fieldtype.textfield.cshtml", FieldViewResolver.GetFieldView(form.Id, "Textfield", "First Name"));
        Assert.Equal("~/App_Plugins/UmbracoForms/Views/Forms/" + form.Id + "/Script.cshtml", FormViewResolver.GetScriptView(form.Id));

        // A view named after the caption, lower-cased with its space removed ("First Name" to
        // firstname.cshtml), wins over the field type view.
        File.WriteAllText(Path.Combine(folder, "firstname.cshtml"), "");
        Assert.Equal("~/App_Plugins/UmbracoForms/Views/Forms/" + form.Id + "/firstname.cshtml", FieldViewResolver.GetFieldView(form.Id, "Textfield", "First Name"));
    }

    [Fact]
    public void DynamicRecordFindsAValueByCaptionWithoutSpaces()
    {
        var form = _host.NewForm();
        Post(form, new FormViewModel { FormId = form.Id, FormStep = 1 }, new NameValueCollection { { form.AllFields[0].Id.ToString(), "Ada" } });

        // Records is dynamic; Where takes a dynamic query string in which @0 is bound to 1050, the
        // page id the posted record carries.
        dynamic records = new DynamicForm(form.Id.ToString()).Records;
        var found = 0;
        foreach (dynamic record in records.Where("UmbracoPageId == @0", 1050))
        {
            // Member names are matched to captions with spaces removed and case ignored, so
            // FirstName and firstname both read "First Name".
            Assert.Equal("Ada", (string)record.FirstName);
            Assert.Equal("Ada", (string)record.firstname);
            found++;
        }
        // Exactly one match, because this test posted the form's only record.
        Assert.Equal(1, found);
    }
}
