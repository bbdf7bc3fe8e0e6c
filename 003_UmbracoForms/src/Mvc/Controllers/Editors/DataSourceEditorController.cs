/*
 * Back-office editor for form data sources. It creates a named data source and edits its provider
 * type and settings, including uploaded files. It deletes a data source only when no form points
 * to it, and it builds a new form from the fields a data source exposes. Each action opens its own
 * storage object, does its reads or writes, and disposes it. Provider settings are held as a
 * key-value dictionary on the data source. They become usable only after the provider's
 * LoadSettings has read them from that data source, which is why LoadSettings is called before any
 * validation or field listing.
 */
namespace Umbraco.Forms.MVC.Controllers.Editors {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Mvc;
    using Umbraco.Cms.Web.Editors;
    using Umbraco.Forms.Core.Common;
    using Umbraco.Forms.MVC.Models;
    using Umbraco.Framework;
    using Umbraco.Cms.Web.Mvc.ActionFilters;
    using Umbraco.Forms.Core;
    using Umbraco.Forms.Data.Storage;
    using Umbraco.Cms.Web.Model.BackOffice.Editors;


    /// <summary>
    /// The data source editor controller.
    /// </summary>
    [Editor(Umbraco.Forms.MVC.Config.DataSourceEditorControllerId)]
    [Cms.Web.Mvc.ActionFilters.SupportClientNotifications]    
    public class DataSourceEditorController : StandardEditorController {

        public DataSourceEditorController(Cms.Web.Context.IBackOfficeRequestContext requestContext)
            : base(requestContext) {

        }

        /// <summary>
        /// Creates the new.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult CreateNew() {
            var createModel = new CreateDataSourceModel();

            return View(createModel);
        }

        [SupportsPathGeneration]
        [HttpPost, Save]
        [System.Web.Mvc.ActionName("CreateNew")]        
        [ValidateInput(false)]
        public ActionResult CreateNewDataSource(CreateDataSourceModel createModel) {
            // An invalid model is shown again with its validation errors, and nothing is stored.
            if (!this.TryValidateModel(createModel)) {
                return View(createModel);
            }

            // The Id comes from the entity that InsertDataSource returns.
            Guid newId = CreateNewDataSource(createModel.Name);

            HiveId entityId = new HiveId(newId);

            // Registers the path from the system root through the data source tree root to the new
            // entity, so the client tree can locate and select it.
            this.GeneratePathsForCurrentEntity(
                new Framework.EntityPathCollection(
                    entityId,
                    new Framework.EntityPath(new HiveId(FixedHiveIds.SystemRoot, Umbraco.Forms.Core.Constants.FormsDataSourceTree.RootId), entityId))); 

            return RedirectToAction("Edit", new { id = new HiveId(newId) });
        }

        /// <summary>
        /// Creates a data source with only a name and no provider type, which Edit handles by
        /// leaving the type unset.
        /// </summary>
        private Guid CreateNewDataSource(string name) {
            var ds = FormDataSource.Create();
            ds.Name = name;

            var dsStorage = new DataSourceStorage();
            ds = dsStorage.InsertDataSource(ds);
            dsStorage.Dispose();

            return ds.Id;
        }


        /// <summary>
        /// Edits the specified given Id.
        /// </summary>
        /// <param name="id">The given Id.</param>
        /// <returns>The edit view.</returns>
        public override ActionResult Edit(Framework.HiveId? id) {
            Framework.Mandate.ParameterNotEmpty(id, "id");

            var dsStorage = new DataSourceStorage();
            // The HiveId's inner value must be a Guid, or this cast throws.
            var ds = dsStorage.GetDataSource((Guid)id.Value.Value);
            dsStorage.Dispose();

            var model = new DataSourceEditorModel
            {
                Guid = ds.Id,
                Name = ds.Name,
                DataSource = ds
            };

            // A data source without a provider type is shown with no type selected and
            // ValidSettings left at its default.
            if (ds.Type != null) {
                model.Type = ds.Type.Id;

                // The settings must be loaded into the provider before ValidateSettings, so that
                // validation sees the stored values.
                ds.Type.LoadSettings(ds);

                model.ValidSettings = ds.Type.ValidateSettings().Count == 0;
            }

            return View("Edit", model);
        }

        /// <summary>
        /// Edits the form.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        [HttpPost]
        [ValidateInput(false)]
        [System.Web.Mvc.ActionName("Edit")]
        [Save]
        public ActionResult EditForm(DataSourceEditorModel model) {

            Framework.Mandate.ParameterNotNull(model, "model");            

            // Binds the request values onto the posted model again, including the Submit and Type
            // fields used below.
            TryUpdateModel(model);

            // An empty Submit means a real save. Otherwise, for example after another type is
            // picked, the page re-renders with the stored name and settings and the newly chosen
            // Type, and nothing is saved.
            if (string.IsNullOrEmpty(model.Submit)) {
                return ProcessSubmit(model);
            }

            var dsStorage = new DataSourceStorage();
            var ds = dsStorage.GetDataSource(model.Guid);
            dsStorage.Dispose();

            var dataSourceEditorModel = new DataSourceEditorModel
            {
                Guid = ds.Id,
                Name = ds.Name,
                DataSource = ds
            };

            dataSourceEditorModel.Type = model.Type;

            return View("Edit", dataSourceEditorModel);
        }

        /// <summary>
        /// save changes
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private ActionResult ProcessSubmit(DataSourceEditorModel model) {
            Framework.Mandate.ParameterNotNull(model, "model");
            var dsStorage = new DataSourceStorage();
            var ds = dsStorage.GetDataSource(model.Guid);

            ds.Name = model.Name;
            // The provider is looked up from the posted type id, so changing the type in the
            // editor swaps the provider here.
            ds.Type = Core.Providers.FormDataSourceTypeProviderCollection.Instance.GetProvider(model.Type);
            // The settings are rebuilt from scratch, so keys the chosen provider does not declare
            // are dropped.
            ds.Settings.Clear();

            foreach (var setting in ds.Type.Settings()) {
                var setVal = string.Empty;

                // A setting that is missing from the request is stored as an empty string.
                if (Request["Setting_" + setting.Key] != null)
                    setVal = Request["Setting_" + setting.Key];

                // An uploaded file under the same setting key overrides the text value, and the
                // stored value becomes the file's virtual path.
                if (ControllerContext.HttpContext.Request.Files.Count > 0 && ControllerContext.HttpContext.Request.Files.AllKeys.Contains("Setting_" + setting.Key)) {
                    var file = ControllerContext.HttpContext.Request.Files["Setting_" + setting.Key];

                    // Each upload gets a new GUID folder, so two uploads with the same file name
                    // never overwrite each other.
                    var path = Core.Configuration.Path + "/files/" + Guid.NewGuid().ToString() + "/";

                    if (!System.IO.Directory.Exists(HttpContext.Server.MapPath(path)))
                        System.IO.Directory.CreateDirectory(HttpContext.Server.MapPath(path));

                    // GetFileName strips any directory part the client sent with the file name.
                    var fileName = System.IO.Path.GetFileName(file.FileName);

                    file.SaveAs(HttpContext.Server.MapPath(path + fileName));

                    setVal = path + fileName;
                }

                ds.Settings.Add(setting.Key, setVal);
            }

            ds.Type.LoadSettings(ds);

            var errors = ds.Type.ValidateSettings();

            // Changes are stored only when validation returns no errors. Both branches redirect to
            // Edit, so the notification appears on the reloaded page.
            if (!errors.Any()) {
                dsStorage.UpdateDataSource(ds);

                dsStorage.Dispose();
                Notifications.Add(new NotificationMessage("Success", "Data source saved", NotificationType.Success));
                return RedirectToAction("Edit", new { id = new HiveId(model.Guid) });
            }
            else {
                dsStorage.Dispose();

                //add error message
                Notifications.Add(new NotificationMessage("Failed", "Please check settings", NotificationType.Error));

                return RedirectToAction("Edit", new { id = new HiveId(model.Guid) });
            }

        }

        /// <summary>
        /// Deletes the specified given id.
        /// </summary>
        /// <param name="id">The given id.</param>
        /// <returns>A json result.</returns>
        [HttpDelete]
        public virtual JsonResult Delete(Framework.HiveId? id) {
            Framework.Mandate.ParameterNotEmpty(id, "id");

            var guid = (Guid)id.Value.Value;
            var dsStorage = new DataSourceStorage();            
            var ds = dsStorage.GetDataSource(guid);           
            
            var formStorage = new FormStorage();
            // Collects the forms whose DataSource matches this data source's Id.
            var forms = formStorage.GetAllForms().Where(form => form.DataSource == new Guid(ds.Id.ToString()));
            formStorage.Dispose();

            // Deletion is refused while any form still refers to this data source.
            if (forms.Count() > 0) {
                dsStorage.Dispose();
                throw new ArgumentException("Can't delete a DataSource currently used by a Form. Please remove all references first!");
            }

            dsStorage.DeleteDataSource(ds);
            dsStorage.Dispose();

            var result = new
            {
                Result = "Success"
            };

            return Json(result);
        }

        public ActionResult CreateFormFromDataSource(Guid dataSourceGuid) {
 
            var model = new CreateFormFromDataSourceModel();
            
            var dsStorage = new DataSourceStorage();
            var ds = dsStorage.GetDataSource(dataSourceGuid);
            // The settings are loaded so the view can ask the provider for its available fields.
            ds.Type.LoadSettings(ds);
            dsStorage.Dispose();

            model.DataSourceGuid = dataSourceGuid;
            model.DataSource = ds;
            // The suggested name appends " form", so a source named "Customers" proposes
            // "Customers form".
            model.Name = ds.Name + " form";
 
            return View(model);
        }


        [System.Web.Mvc.ActionName("CreateFormFromDataSource")]
        [HttpPost]
        public ActionResult CreateFormFromDataSource(CreateFormFromDataSourceModel model) {
        
            var dsStorage = new DataSourceStorage();
            var ds = dsStorage.GetDataSource(model.DataSourceGuid);
            ds.Type.LoadSettings(ds);
            dsStorage.Dispose();

            var formStorage = new FormStorage();
          
            // The new form gets exactly one page holding one fieldset, and every generated field
            // goes into that fieldset.
            var f = Form.Create();
            f.Name = model.Name;
            var p = Page.CreatePage();
            p.Caption = "Page";
            var fs = FieldSet.Create();
            fs.Caption = "Fieldset";

            f.Created = DateTime.Now;
            f.DataSource = ds.Id;
            
            // The form is inserted before its fields are built, and it is saved again at the end
            // with its page attached.
            formStorage.InsertForm(f);

            int Sorter = 0;
            var mapps = new List<FormDataSourceMapping>();

            foreach (var fi in ds.Type.GetAvailableFields()) {

                // A field is used only if it is not protected and the posted value for its key is
                // "Include".
                if (!fi.Value.IsProtected && Request["FormFields_" + fi.Key.ToString()] == "Include") { 

                    var field = fi.Value;

                    var Mapp = new FormDataSourceMapping();
                    Mapp.DataType = field.FieldDataType;
                    Mapp.DataFieldKey = field.Key;
                    Mapp.FormId = f.Id;
                    
                    var formfield = Field.Create();
                    // For a foreign-key field, the mapping records the prevalue table and key
                    // field. The value field is read from the request only when the provider lists
                    // choices for it, and the form field gets the default prevalue source.
                    if (field.IsForeignKey) {
                        Mapp.PrevalueKeyfield = field.PrevalueKeyField;
                        Mapp.PrevalueTable = field.PrevalueSource;
                        if (field.AvailablePrevalueValueFields != null) {
                            Mapp.PrevalueValueField = Request["FormFieldsForeignKey_" + fi.Key.ToString()];
                        }
                        formfield.PreValueSource = FieldPreValueSource.GetDefaultProvider();
                    }
                    
                    if (field.IsMandatory) {
                        formfield.Mandatory = true;
                    }
                    formfield.Caption = DisPascalize(field.Name.ToString());
                    // Sorter counts every included field, including the defaulted ones left out of
                    // the fieldset, so the sort orders can have gaps.
                    formfield.SortOrder = Sorter;
                    string fieldType = Request["FormFieldsType_" + fi.Key.ToString()];
                    // An empty choice or "contour_default" falls back to the default string field
                    // type. Any other value must parse as a field type Guid.
                    if (fieldType != "" && fieldType != "contour_default") {
                        formfield.FieldType = Core.Providers.FieldTypeProviderCollection.Instance.GetProvider(new Guid(fieldType));

                    }
                    else {
                        formfield.FieldType = Core.Providers.FieldTypeProviderCollection.Instance.GetProvider(new Guid(Config.DefaultStringFieldType));
                    }
                    
                    formfield.RegEx = string.Empty;
                    formfield.DataSourceFieldKey = field.Key;
                    formfield.ToolTip = field.Name;
                    // A "contour_default" field is not shown on the form; its mapping instead
                    // carries a fixed default value taken from the request. A mapping is added for
                    // every included field either way.
                    if (fieldType != "contour_default") {
                        fs.Fields.Add(formfield);
                    }
                    else {
                        Mapp.DefaultValue = Request["FormFieldsDefault_" + fi.Key.ToString()];
                    }

                    mapps.Add(Mapp);

                    Sorter = Sorter + 1; 


                }



            }

            p.FieldSets.Add(fs);
            f.Pages.Add(p);         
            f.DataSource = ds.Id;           
            // Saves the page and fieldset built above, and the returned form is used for the
            // mappings.
            f = formStorage.UpdateForm(f);
            formStorage.Dispose();
            
            var mappingStorage = new Data.Storage.DataSourceFieldMappingsStorage();
            // Existing mappings for the form are removed first, so only those built in this run
            // remain.
            mappingStorage.DeleteFormMappings(f);
            foreach (var item in mapps) {
                mappingStorage.InsertMapping(item, ds, f);
            }
            mappingStorage.Dispose();

            // Opens the new form in the form editor on its first tab.
            return RedirectToAction("Edit", "FormEditor", new { id = new HiveId(f.Id), tabId = 0 });
        }

        /// <summary>
        /// Turns a PascalCase name into spaced words through four regex passes. Lower-to-upper
        /// boundaries come first, then the last capital of a capital run that starts a word, then
        /// letter-to-digit and digit-to-letter boundaries. For example, "HTMLParser2Value" becomes
        /// "HTMLParser2 Value", then "HTML Parser2 Value", then "HTML Parser 2 Value".
        /// </summary>
        private string DisPascalize(string PascalString) {
            
            string s = PascalString;
            s = System.Text.RegularExpressions.Regex.Replace(s, "([^A-Z])([A-Z])", "$1 $2").Trim();
            s = System.Text.RegularExpressions.Regex.Replace(s, "([A-Z])([A-Z])([^A-Z])", "$1 $2$3").Trim();
            s = System.Text.RegularExpressions.Regex.Replace(s, "([A-Za-z])([0-9])", "$1 $2").Trim();
            s = System.Text.RegularExpressions.Regex.Replace(s, "([0-9])([A-Za-z])", "$1 $2").Trim();
            return s;

        }

    }
}
