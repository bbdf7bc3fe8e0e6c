/*
 * Serves the back-office editor screens for forms: creating one (from a named template or as a
 * blank form), editing its settings, deleting, archiving and unarchiving, importing and exporting
 * XML, and previewing it live. Most actions open a FormStorage, load the form by the Guid held in
 * the HiveId's value, dispose the storage and then build a view model. The create, archive and
 * unarchive posts also register the form's tree path under a fixed system root id. Preview is a
 * loop between two actions: PreviewForm saves the posted step and stores the next step and record
 * id in TempData under the two key constants, then redirects to the Preview GET, which renders the
 * form through a macro.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Xml;
using Umbraco.Cms.Web.Context;
using Umbraco.Cms.Web.Editors;
using Umbraco.Cms.Web.Macros;
using Umbraco.Cms.Web.Model.BackOffice.Editors;
using Umbraco.Cms.Web.Mvc.ActionFilters;
using Umbraco.Framework;
using Umbraco.Framework.Persistence.Model;
using Umbraco.Framework.Persistence.Model.Constants;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Providers;
using Umbraco.Forms.Data;
using Umbraco.Forms.Data.Storage;
using Umbraco.Framework.TypeMapping;
using Umbraco.Hive;
using Umbraco.Hive.RepositoryTypes;
using Umbraco.Forms.MVC.Helpers;
using Umbraco.Forms.MVC.Models;

namespace Umbraco.Forms.MVC.Controllers.Editors
{
    [Editor("CD0D59B9-3F59-488B-B4E3-CCE4F217A458")]
    [SupportClientNotifications]
    public class FormEditorController : StandardEditorController
    {
        /// <summary>
        /// Holds the same back-office context passed to the constructor; Preview uses it to reach
        /// Hive and the framework's type mappers.
        /// </summary>
        public IRoutableRequestContext RoutableRequestContext { get; set; }
        /// <summary>
        /// Built once per controller instance and used only by Preview to render the form macro to
        /// a string.
        /// </summary>
        private readonly MacroRenderer _macroRenderer;

        /// <summary>
        /// TempData keys for the multi-step preview; only PreviewForm writes FormStepKey, while
        /// both Preview and PreviewForm write FormRecordIdKey, so they must stay paired with
        /// whatever reads them during rendering.
        /// </summary>
        private const string FormStepKey = "ContourFormStep";
        private const string FormRecordIdKey = "ContourFormRecordId";

        public FormEditorController(IBackOfficeRequestContext requestContext)
            : base(requestContext)
        {
            RoutableRequestContext = requestContext;
            // Must come after the property assignment above, because the renderer is built from
            // that property's registered components.
            _macroRenderer = new MacroRenderer(RoutableRequestContext.RegisteredComponents, RoutableRequestContext);
        }

        /// <summary>
        /// Create form screen
        /// </summary>
        /// <returns></returns>
        [System.Web.Mvc.HttpGet]
        public ActionResult CreateNew()
        {

            CreateFormModel model = new CreateFormModel();
            Dictionary<string, string> templates = new Dictionary<string, string>();
            // Each template name serves as both key and display text, so two templates with the
            // same name would make Dictionary.Add throw.
            foreach (var item in Config.GetTemplates())
            {
                templates.Add(item, item);
            }

            // The SelectList reads the dictionary entries' Key and Value properties for option
            // value and label.
            ViewBag.PossibleTemplates = new SelectList(templates, "Key", "Value");

            return View(model);
        }

        /// <summary>
        /// Form handler for saving the data from the 'create new form' screen
        /// </summary>
        /// <param name="createModel"></param>
        /// <returns></returns>
        [HttpPost, ValidateInput(false), Save(), ActionName("CreateNew"), SupportsPathGeneration]
        public ActionResult CreateNewForm(CreateFormModel createModel)
        {
            // When validation fails the same create view is returned with the posted values, and
            // nothing is stored.
            if (!TryValidateModel(createModel))
            {
                return View(createModel);
            }

            // The form is stored, and given its Guid, before its tree path is generated from that
            // Guid.
            var formKey = CreateNewForm(createModel.Name, createModel.Template);
            var formId = new HiveId(formKey);

            // Specify the Forms' anchored locations
            // [system root][form]
            GeneratePathsForCurrentEntity(new EntityPathCollection(
                formId,
                new[] { new EntityPath(new[] { new HiveId("system", null, new HiveIdValue(new Guid("607671AF-475A-49C0-BDA9-782C687595A7"))), formId }) }));

            // The redirect id wraps the same Guid as formId, so the editor opens the form just
            // created.
            return RedirectToAction("Edit", new { id = new HiveId(formKey) });
        }

        /// <summary>
        /// Returns the stored form's Guid; both the create post and the dashboard handler call it.
        /// A non-empty template name loads that template; otherwise a blank form is built.
        /// </summary>
        private Guid CreateNewForm(string name, string template)
        {
            Form f = null;
            // Null and empty template names both take the blank-form branch.
            if (!string.IsNullOrEmpty(template))
            {
                f = Config.GetFormTemplate(template);
            }
            else
            {
                // A blank form gets exactly one page holding one fieldset, and both are captioned
                // with the form's name.
                f = Form.Create();

                // default a page and fieldset
                Page p = Page.CreatePage();
                p.Caption = name;

                FieldSet fs = FieldSet.Create();
                fs.Caption = name;

                p.FieldSets.Add(fs);

                f.Pages.Add(p);
            }
            // Set on both branches, so the given name replaces any name the template carried.
            f.Name = name;

            FormStorage _fs = new FormStorage();

            // Reassigned because InsertForm returns the stored form, and its Id is the value
            // returned at the end.
            f = _fs.InsertForm(f);

            // Only template-based forms get this second update after the insert; blank forms are
            // written once.
            if (!string.IsNullOrEmpty(template))
            {
                _fs.UpdateForm(f);
            }
            _fs.Dispose();

            // For a non-admin creator a Restricted security entry is stored with access and editor
            // visibility set, tied to this form and to the current user's id.
            if (!Security.IsAdmin)
            {
                UserFormSecurity userSecurity = new UserFormSecurity();
                userSecurity.Form = f.Id;
                // The cast requires the current identity to be an UmbracoBackOfficeIdentity; any
                // other identity type throws InvalidCastException here.
                userSecurity.User = ((Cms.Web.Security.UmbracoBackOfficeIdentity)User.Identity).Id.ToString();
                userSecurity.HasAccess = true;
                userSecurity.AllowInEditor = true;
                userSecurity.SecurityType = Core.Enums.FormSecurityType.Restricted;

                UserFormSecurityStorage userFormSecurityStorage = new UserFormSecurityStorage();
                userFormSecurityStorage.InsertUserFormSecurity(userSecurity);
                userFormSecurityStorage.Dispose();
            }
            return f.Id;
        }
        /// <summary>
        /// Alternate create new form handler for the dashboard
        /// </summary>
        [HttpPost, ActionName("CreateNewFromDashboard")]
        public ActionResult CreateNewFromDashboardForm(string name, string template)
        {
            // Same creation as the create post, but with no model validation and no path
            // generation before redirecting to the editor.
            var formKey = CreateNewForm(name, template);
            return RedirectToAction("Edit", new { id = new HiveId(formKey) });
        }
        /// <summary>
        /// Edit Form screen
        /// </summary>
        /// <param name="id">The id of the form</param>
        /// <returns></returns>
        public override ActionResult Edit(HiveId? id)
        {
            // Mandate rejects a missing id; the cast below then needs the id's value to hold a
            // Guid.
            Mandate.ParameterNotEmpty(id, "id");


            // get form
            FormStorage fs = new FormStorage();

            Form f = fs.GetForm((Guid)id.Value.Value);

            fs.Dispose();
            // create model
            FormEditorModel model = new FormEditorModel()
            {
                Id = id.Value,
                Form = f,
                FormName = f.Name,
                Guid = f.Id,
                ManualApproval = f.ManualApproval,
                DisableDefaultStylesheet = f.DisableDefaultStylesheet,
                MarkFields = f.FieldIndicationType,
                Indicator = f.Indicator,
                RequiredErrorMessage = f.RequiredErrorMessage,
                InvalidErrorMessage = f.InvalidErrorMessage,
                ShowValidationSummary = f.ShowValidationSummary,
                HideFieldValidationLabels = f.HideFieldValidation,
                MessageOnSubmit = f.MessageOnSubmit,
                StoreRecordsLocally = f.StoreRecordsLocally
            };

            // GoToPageOnSubmit is stored as text; SendToPage is set only when it parses as a
            // HiveId that has a ProviderGroupRoot and a non-empty ProviderId, and otherwise stays
            // at its default.
            AttemptTuple<HiveId> parsedId = HiveId.TryParse(f.GoToPageOnSubmit);
            if (parsedId.Success)
            {
                var uselessCheck1 = parsedId.Result;

                if (uselessCheck1.ProviderGroupRoot != null)
                {
                    if (parsedId.Result.ProviderId != string.Empty)
                        model.SendToPage = parsedId.Result;
                }
            }

            // The view is named explicitly so that callers such as ProcessSubmit's redirect always
            // land on the Edit view.
            return View("Edit", model);
        }

        /// <summary>
        /// Form handler for Edit form.
        /// </summary>
        /// <param name="model">The form with the posted data/params</param>
        /// <returns></returns>
        [HttpPost, ActionName("Edit"), ValidateInput(false), Save()]
        public ActionResult EditForm(FormEditorModel model)
        {
            // Throws at once when the model binder produced no model.
            Mandate.ParameterNotNull(model, "model");

            // Rebinds the model from the request values; the bool result is ignored, so the save
            // below runs even if binding reports errors.
            TryUpdateModel<FormEditorModel>(model);

            return ProcessSubmit(model);
        }

        private ActionResult ProcessSubmit(FormEditorModel model)
        {

            Mandate.ParameterNotNull(model, "model");

            // The Guid is passed as a string together with every setting and the Design payload;
            // the returned bool decides which notification is queued.
            if (FormDesignSaver.Save(model.Guid.ToString(), model.FormName, model.ManualApproval, model.MessageOnSubmit, model.SendToPage, model.RequiredErrorMessage, model.InvalidErrorMessage, model.ShowValidationSummary, model.HideFieldValidationLabels, model.Design, model.MarkFieldsValue, model.Indicator, model.DisableDefaultStylesheet, model.StoreRecordsLocally))
            {
                Notifications.Add(new NotificationMessage("Success", "Form Saved", NotificationType.Success));

            }
            else
            {
                Notifications.Add(new NotificationMessage("Error", "Form didn't Saved", NotificationType.Error));
            }

            // Redirects in both the success and the failure case, passing activeDesignStep as a
            // route value along with the form id.
            return RedirectToAction("Edit", new { id = new HiveId(model.Guid), activeDesignStep = model.ActiveDesignStep });
        }

        /// <summary>
        /// Form handler for deleting a form
        /// </summary>
        /// <param name="id">the id (guid) of the form to be deleted</param>
        /// <returns></returns>
        [HttpDelete]
        public virtual JsonResult Delete(HiveId? id)
        {
            // The id must be non-empty and hold a Guid for the cast below.
            Mandate.ParameterNotEmpty(id, "id");

            FormStorage fs = new FormStorage();
            Form f = fs.GetForm((Guid)id.Value.Value);

            // The form is loaded first because DeleteForm takes the Form object rather than its
            // id.
            fs.DeleteForm(f);

            fs.Dispose();
            // The client receives this status object as JSON after the delete.
            return Json(new { status = "Success" });
        }
        /// <summary>
        /// Preview form screen
        /// </summary>
        /// <param name="id">The id of the form</param>
        /// <returns></returns>
        public ActionResult Preview(HiveId? id)
        {
            // A recordGuid in the request takes priority over the id: the form is found from the
            // record, and the record id is placed in TempData so the rendered form continues that
            // record.
            if (Request["recordGuid"] != null)
            {
                // set the formstep to the new one, because we need that there for the save to continue
                FormStorage _fs = new FormStorage();
                // A malformed recordGuid makes the Guid constructor throw FormatException.
                Form tempFrm = _fs.GetFormFromRecordId(new Guid(Request["recordGuid"]));
                id = new HiveId(tempFrm.Id);
                TempData[FormRecordIdKey] = new Guid(Request["recordGuid"]);

            }
            // Checked after the recordGuid branch, so a request with only recordGuid still passes.
            Mandate.ParameterNotEmpty(id, "id");

            // The content virtual root serves as the current node while the macro renders.
            HiveId currentNodeId = FixedHiveIds.ContentVirtualRoot;

            var macroParams = new Dictionary<string, object>();
            macroParams.Add("FormId", (Guid)id.Value.Value);

            // The macro receives the form id as a string, since ToDictionary converts each
            // parameter value with ToString.
            var macroString = _macroRenderer.RenderMacroAsString("contourForm", macroParams.ToDictionary(x => x.Key, x => x.Value.ToString()),
                    ControllerContext, false, () =>
                    {
                        // Called by the renderer to supply the current content; it opens a Hive
                        // reader on the virtual root and maps the entity to Content.
                        using (var uow = RoutableRequestContext.Application.Hive.OpenReader<IContentStore>(currentNodeId.ToUri()))
                        {
                            var entity = uow.Repositories.Get<TypedEntity>(currentNodeId);
                            // Throws when the virtual root entity cannot be read, which aborts the
                            // preview.
                            if (entity == null)
                                throw new NullReferenceException("Could not find entity with id " + currentNodeId.ToString());
                            return RoutableRequestContext.Application.FrameworkContext.TypeMappers.Map<Umbraco.Cms.Web.Model.Content>(entity);
                        }
                    });
           
            FormPreviewModel model = new FormPreviewModel { Guid = (Guid)id.Value.Value, MacroContents = macroString };
            return View("Preview", model);
        }
        /// <summary>
        /// Form handler for the Preview form screen that handles the step forwards and backwards
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        [HttpPost, ActionName("Preview")]
        public ActionResult PreviewForm(FormViewModel m)
        {

            // Stores the posted values for this step and returns save data holding the record id
            // and the form with its pages.
            FormSaveData fsd = FormRecordSaver.HandleContourFormSubmit(m.FormId, m.RecordId, m.FormStep, this.ControllerContext);

            FormStorage fs = new FormStorage();
            Form f = fs.GetForm(m.FormId);
            fs.Dispose();

            // Matches when the posted step equals the page count; for example, a two-page form
            // posted with FormStep 2 shows the submit message instead of redirecting, unless the
            // previous button was pressed.
            if (fsd.Form.Pages.Count == m.FormStep)
            {
                if (string.IsNullOrEmpty(Request["contourPrefClicked"]))
                {
                    // MessageOnSubmit is read from a fresh load of the form and wrapped in a
                    // paragraph as the macro output.
                    FormPreviewModel fpm = new FormPreviewModel() { Guid = m.FormId, MacroContents = string.Format("<p>{0}</p>", f.MessageOnSubmit) };
                    return View("Preview", fpm);
                }
            }

            // An empty previous-button field means moving forward: FormStep 1 becomes 2, while a
            // previous click turns 1 into 0.
            if (string.IsNullOrEmpty(Request["contourPrefClicked"]))
            {
                // set the formstep to the new one, because we need that there for the save to continue
                TempData[FormStepKey] = m.FormStep + 1;
                // The record id is carried on both branches so the next step keeps writing to the
                // same record.
                TempData[FormRecordIdKey] = fsd.RecordId;
            }
            else
            {
                TempData[FormStepKey] = m.FormStep - 1;
                TempData[FormRecordIdKey] = fsd.RecordId;
            }

            // Redirecting carries the TempData values into the Preview GET request that renders
            // the next step.
            return RedirectToAction("Preview", new { id = m.FormId });
        }

        /// <summary>
        /// Renders the field preview for a fieldtype on the single provider field settings dialog
        /// </summary>
        /// <param name="fieldTypeGuid">the field type's guid</param>
        /// <param name="prevalues">any prevalue settings for the fieldy</param>
        /// <returns></returns>
        public virtual JsonResult RenderFieldPreview(string fieldTypeGuid, string[] prevalues)
        {
            // fieldTypeGuid must be a valid Guid string, otherwise the Guid constructor throws
            // FormatException.
            var fieldType = FieldTypeProviderCollection.Instance.GetProvider(new Guid(fieldTypeGuid));

            if (fieldType.SupportsPrevalues)
            {
                List<object> prevals = new List<object>();
                // AddRange throws ArgumentNullException when prevalues is null, so callers must
                // send an array for field types that support prevalues.
                prevals.AddRange(prevalues);

                // The markup is returned under the key html so the client can insert it into the
                // dialog.
                return Json(new { html = fieldType.RenderPreviewWithPrevalues(prevals) });
            }
            else
                return Json(new { html = fieldType.RenderPreview() });

        }
        /// <summary>
        /// Retrieves the prevalues for a prevalue source
        /// </summary>
        /// <param name="prevalueSource">the prevalue source's guid</param>
        /// <returns></returns>
        public virtual JsonResult GetPrevalues(string prevalueSource)
        {
            Data.Storage.PrevalueSourceStorage pts = new PrevalueSourceStorage();
            // prevalueSource must be a valid Guid string.
            FieldPreValueSource pvs = pts.GetPrevalueSource(new Guid(prevalueSource));
            pts.Dispose();

            // Settings are loaded into the source type before it is asked for values; sources
            // without settings skip this.
            if (pvs.Settings != null)
            {
                pvs.Type.LoadSettings(pvs);
            }

            // No field is passed, so the values returned are not tied to any particular field.
            List<Core.PreValue> values = pvs.Type.GetPreValues((Field)null);
            // The value list is returned under the key html, though it holds data objects rather
            // than markup.
            return Json(new { html = values });

        }
        /// <summary>
        /// Archive form screen
        /// </summary>
        /// <param name="id">the id (guid) of the form to archive</param>
        /// <returns></returns>
        public ActionResult Archive(HiveId? id)
        {
            Mandate.ParameterNotEmpty(id, "id");

            // get form
            FormStorage fs = new FormStorage();
            // The form is loaded only for display; archiving happens in the POST handler.
            Form f = fs.GetForm((Guid)id.Value.Value);
            fs.Dispose();

            ArchiveFormModel model = new ArchiveFormModel()
                                         {
                                             Id = f.Id,
                                             Form = f
                                         };
            return View("Archive", model);
        }
        /// <summary>
        /// Form handler for the archive form screen
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost, ActionName("Archive"), ValidateInput(false), Save()]
        [SupportsPathGeneration]
        public ActionResult ArchiveForm(Guid id)
        {
            // get form
            FormStorage fs = new FormStorage();
            Form f = fs.GetForm(id);

            // Only the Archived flag changes; the form is then written back with UpdateForm.
            f.Archived = true;

            fs.UpdateForm(f);
            fs.Dispose();

            ArchiveFormModel model = new ArchiveFormModel()
                                         {
                                             Id = f.Id,
                                             Form = f
                                         };


            // Specify the Forms' anchored locations
            // [system root][archive root node][form]
            var formId = new HiveId(id);
            // The archived form's path places an archive node between the system root and the
            // form.
            GeneratePathsForCurrentEntity(new EntityPathCollection(
                formId,
                new[] { new EntityPath(new[] { new HiveId("system", null, new HiveIdValue(new Guid("607671AF-475A-49C0-BDA9-782C687595A7"))), new HiveId("archive"), formId }) }));

            // The archive view is returned directly rather than through a redirect.
            return View("Archive", model);
        }

        /// <summary>
        /// Unarchive form screen
        /// </summary>
        /// <param name="id">the id (guid) of the form to unarchive</param>
        /// <returns></returns>
        public ActionResult UnArchive(HiveId? id)
        {
            Mandate.ParameterNotEmpty(id, "id");

            // get form
            FormStorage fs = new FormStorage();
            Form f = fs.GetForm((Guid)id.Value.Value);
            fs.Dispose();

            UnArchiveFormModel model = new UnArchiveFormModel()
            {
                Id = f.Id,
                Form = f
            };
            return View("UnArchive", model);
        }

        /// <summary>
        /// Form handler for the unarchive form screen
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpPost, ActionName("UnArchive"), ValidateInput(false), Save(), SupportsPathGeneration]
        public ActionResult UnArchiveForm(Guid id)
        {
            // get form
            FormStorage fs = new FormStorage();
            Form f = fs.GetForm(id);

            // Clearing the flag and saving returns the form to the normal list.
            f.Archived = false;

            fs.UpdateForm(f);

            fs.Dispose();

            UnArchiveFormModel model = new UnArchiveFormModel()
                                         {
                                             Id = f.Id,
                                             Form = f
                                         };

            // Specify the Forms' anchored locations
            // [system root][form]
            var formId = new HiveId(id);
            // The path goes back to system root then form, with the archive node left out.
            GeneratePathsForCurrentEntity(new EntityPathCollection(
                formId,
                new[] { new EntityPath(new[] { new HiveId("system", null, new HiveIdValue(new Guid("607671AF-475A-49C0-BDA9-782C687595A7"))), formId }) }));

            return View("UnArchive", model);
        }
        /// <summary>
        /// Import forms screen
        /// </summary>
        /// <param name="id">not used</param>
        /// <returns></returns>
        public ActionResult Import(HiveId? id)
        {
            // The id still has to be non-empty, although the import screen does not use it.
            Mandate.ParameterNotEmpty(id, "id");

            ImportFormModel model = new ImportFormModel();
            return View("Import", model);
        }
        /// <summary>
        /// Form handler for the import forms screen 
        /// </summary>
        /// <returns></returns>
        [HttpPost, ValidateInput(false), Save(), ActionName("Import")]
        public ActionResult ImportForm()
        {
            HttpPostedFileBase file = Request.Files["formfile"];
            // A missing or empty upload re-renders the import view with Imported set to false.
            if (file != null && file.ContentLength > 0)
            {
                // A new Guid names both a fresh folder and the file inside it, so concurrent
                // uploads do not collide.
                var fileSessionKey = Guid.NewGuid().ToString();

                var savepath = new DirectoryInfo(HttpContext.Server.MapPath("/App_Plugins/Packages/Contour/files/") + fileSessionKey);
                if (!savepath.Exists)
                    savepath.Create();

                string savedfile = Path.Combine(savepath.FullName, fileSessionKey);
                file.SaveAs(savedfile);


                // The whole file is read into memory so that the file and its folder can be
                // removed before parsing.
                var r = new StreamReader(savedfile);

                string xmlString = r.ReadToEnd();
                r.Close();
                System.IO.File.Delete(savedfile);
                // Deletes the per-upload folder recursively once its only file is gone.
                savepath.Delete(true);

                XmlDocument xml = new XmlDocument();
                // With a null XmlResolver, external entities and DTDs in the uploaded XML are not
                // fetched.
                xml.XmlResolver = null;
                // Malformed XML makes LoadXml throw an XmlException, and no import happens.
                xml.LoadXml(xmlString);

                var form = ImportExportHelper.ImportFormFromXml(xml, true);

                ImportFormModel model = new ImportFormModel();

                // Imported and Form let the view show the result of the import.
                model.Imported = true;

                model.Form = form;

                return View("Import", model);

            }
            else
            {
                ImportFormModel model = new ImportFormModel();
                model.Imported = false;

                return View("Import", model);
            }
        }

        /// <summary>
        /// Export form function (no screen)
        /// </summary>
        /// <param name="id">the id (guid) of the form to export</param>
        /// <returns></returns>
        public ActionResult Export(HiveId? id)
        {
            Mandate.ParameterNotEmpty(id, "id");

            // get form
            FormStorage fs = new FormStorage();
            // The id must be non-empty and hold a Guid.
            Form f = fs.GetForm((Guid)id.Value.Value);
            fs.Dispose();

            Response.AddHeader("Content-Disposition", "attachment;filename=\"" + f.Name + ".ucf\"");
            Response.ContentType = "application/octet-stream";

            XmlDocument xml = ImportExportHelper.ExportFormToXml(f);

            string fileName = f.Name + ".ucf";

            // The form's XML is sent as UTF-8 bytes of InnerXml.
            byte[] data = Encoding.UTF8.GetBytes(xml.InnerXml);

            // ClearHeaders removes the headers set above, so the Content-Disposition sent is the
            // one added next, with the name unquoted.
            Response.ClearHeaders();
            Response.AddHeader("Content-Disposition", "attachment; filename=" + fileName);
            // The byte array is returned as the file body, typed as octet-stream.
            return File(data, "application/octet-stream");

        }
    }
}
