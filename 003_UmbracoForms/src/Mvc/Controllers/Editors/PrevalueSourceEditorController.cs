/*
 * Creates, edits and deletes prevalue sources from the back office. The create POST inserts a
 * source with only a name, registers a tree path for it under a fixed system root, and redirects
 * to Edit. The edit POST either re-renders the stored source with the posted Type or, when Submit
 * is empty, hands off to ProcessSubmit. ProcessSubmit rebuilds every setting of that type from
 * form fields and uploads, validates them through the type provider, and stores the source only if
 * validation returns nothing. Delete refuses any source still used by a form.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using Umbraco.Cms.Web.Context;
using Umbraco.Cms.Web.Editors;
using Umbraco.Cms.Web.Model.BackOffice.Editors;
using Umbraco.Cms.Web.Mvc.ActionFilters;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Providers;
using Umbraco.Forms.MVC.Models;
using Umbraco.Framework;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.MVC.Controllers.Editors
{
    [Editor("9E06A621-F824-4A98-9F81-70E1AD61AF36")]
    [SupportClientNotifications]
    public class PrevalueSourceEditorController : StandardEditorController
    {
        public PrevalueSourceEditorController(IBackOfficeRequestContext requestContext)
            : base(requestContext)
        { }

        #region CreateNew

        [HttpGet]
        public ActionResult CreateNew()
        {
            var model = new CreatePrevalueSourceModel();
            return View(model);
        }

        [ValidateInput(false)]
        [ActionName("CreateNew"), SupportsPathGeneration, Save, HttpPost]
        public ActionResult CreateNewPrevalueSource(CreatePrevalueSourceModel createModel)
        {
            // On validation failure the same view is returned with the posted model so the errors
            // show, and nothing is inserted.
            if (!TryValidateModel(createModel))
                return View(createModel);

            var newNodeId = CreateNewPrevalueSource(createModel.Name);

            // Generate the path for the front end app
            var hiveId = new HiveId(newNodeId);
            // The path has two levels, the fixed root and then the new node, so the tree can place
            // a freshly created item.
            var path = new EntityPath(new[]
                                      {
                                          new HiveId("system", null, new HiveIdValue(new Guid("7A9C48F1-CA2F-4868-94C0-019762CA05E0"))),
                                          hiveId
                                      });

            GeneratePathsForCurrentEntity(new EntityPathCollection(hiveId, new[] { path }));

            // Redirect to the edit action
            return RedirectToAction("Edit", new { id = new HiveId(newNodeId) });
        }

        /// <summary>
        /// The id is read from the object returned by InsertPrevalueSource, so the caller gets the
        /// key the storage assigned.
        /// </summary>
        private Guid CreateNewPrevalueSource(string name)
        {
            var item = FieldPreValueSource.Create();
            item.Name = name;
            var storage = new PrevalueSourceStorage();
            item = storage.InsertPrevalueSource(item);
            storage.Dispose();
            return item.Id;
        }
        #endregion

        /// <summary>
        /// id.Value.Value is the Guid inside the HiveId. model.Type stays at its default for a
        /// source that has no type yet.
        /// </summary>
        public override ActionResult Edit(HiveId? id)
        {
            Framework.Mandate.ParameterNotEmpty(id, "id");

            var storage = new PrevalueSourceStorage();
            var value = storage.GetPrevalueSource(id.Value.Value);
            storage.Dispose();
            var model = new PrevalueSourceEditorModel
            {
                Guid = value.Id,
                Name = value.Name,
                PreValueSource = value
            };

            if (value.Type != null)
                model.Type = value.Type.Id;

            return View("Edit", model);
        }

        [ActionName("Edit"), HttpPost, ValidateInput(false), Save]
        public ActionResult EditForm(PrevalueSourceEditorModel model)
        {
            Framework.Mandate.ParameterNotNull(model, "model");
            TryUpdateModel(model);

            // An empty Submit means save. Any other value re-displays the stored source with the
            // posted Type, without writing.
            if (String.IsNullOrEmpty(model.Submit))
                return ProcessSubmit(model);

            var storage = new PrevalueSourceStorage();
            var value = storage.GetPrevalueSource(model.Guid);
            storage.Dispose();
            var foundModel = new PrevalueSourceEditorModel
            {
                Guid = value.Id,
                Name = value.Name,
                PreValueSource = value
            };
            foundModel.Type = model.Type;

            return View("Edit", foundModel);
        }

        private ActionResult ProcessSubmit(PrevalueSourceEditorModel model)
        {
            Framework.Mandate.ParameterNotNull(model, "model");

            var storage = new PrevalueSourceStorage();
            var value = storage.GetPrevalueSource(model.Guid);
            value.Name = model.Name;
            // The provider comes from the posted Type, so choosing a different type here replaces
            // the old one outright.
            value.Type = FieldPreValueSourceTypeProviderCollection.Instance.GetProvider(model.Type);
            // Clearing first drops keys of a previous type. The loop then adds every key the new
            // type declares, using an empty string when the field was not posted.
            value.Settings.Clear();

            foreach (var s in value.Type.Settings())
            {
                var valueConfig = string.Empty;
                if (Request["Setting_" + s.Key] != null)
                {
                    valueConfig = Request["Setting_" + s.Key];
                }

                // An upload under the same Setting_ key overrides the text value. Each file goes
                // to a new GUID-named folder under the configured path, so two uploads named
                // list.csv never collide. The setting stores the virtual path, e.g.
                // <Path>/files/<new guid>/list.csv, and GetFileName drops any client folders.
                var httpFiles = ControllerContext.HttpContext.Request.Files;
                if (httpFiles.Count > 0 && httpFiles.AllKeys.Contains("Setting_" + s.Key))
                {
                    System.Web.HttpPostedFileBase hpf = null;
                    hpf = httpFiles["Setting_" + s.Key];
                    var fileName = System.IO.Path.GetFileName(hpf.FileName);
                    var savePath = Umbraco.Forms.Core.Configuration.Path + "/files/" + Guid.NewGuid().ToString() + "/";
                    if (System.IO.Directory.Exists(HttpContext.Server.MapPath(savePath)) == false)
                    {
                        System.IO.Directory.CreateDirectory(HttpContext.Server.MapPath(savePath));
                    }
                    hpf.SaveAs(HttpContext.Server.MapPath(savePath + fileName));
                    valueConfig = savePath + fileName;
                }

                value.Settings.Add(s.Key, valueConfig);
            }

            // Settings must be loaded into the provider before ValidateSettings, which checks what
            // was loaded.
            value.Type.LoadSettings(value);
            var ex = value.Type.ValidateSettings();

            // Both outcomes redirect to Edit, so after a failure the page shows the stored values,
            // not the rejected input.
            if (ex.Any() == false)
            {
                storage.UpdatePreValueSource(value);
                storage.Dispose();
                Notifications.Add(new NotificationMessage("Success", "Prevalue source saved", NotificationType.Success));
                return RedirectToAction("Edit", new { id = new HiveId(model.Guid) });
            }

            storage.Dispose();
            Notifications.Add(new NotificationMessage("Failed", "Please check settings", NotificationType.Error));
            return RedirectToAction("Edit", new { id = new HiveId(model.Guid) });
        }

        [HttpDelete]
        public virtual JsonResult Delete(HiveId? id)
        {
            Framework.Mandate.ParameterNotEmpty(id, "id");
            Guid guid = id.Value.Value;

            var storage = new PrevalueSourceStorage();
            var value = storage.GetPrevalueSource(guid);
            // An in-use source makes the action throw rather than return a JSON status, and
            // nothing is deleted.
            if (value.IsInUse())
                throw new ArgumentException("Can't delete a PrevalueSource currently used by a Form. Please remove all references first!");

            storage.DeletePrevalueSource(value);
            storage.Dispose();

            return Json(new { Status = "Success" });
        }
    }
}
