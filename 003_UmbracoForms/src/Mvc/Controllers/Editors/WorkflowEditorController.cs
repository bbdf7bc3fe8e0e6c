/*
 * Edits the workflows attached to a form, mainly through a setup dialog. SetupDialog fills the
 * dialog from a stored workflow when a guid is given, otherwise it starts a new active one.
 * UpdateWorkFlow re-renders the dialog while Submit is empty. Once Submit has a value, it builds a
 * fresh Workflow from the posted fields and settings, updates the stored one under the posted id
 * or inserts it when there is none, then shows SetupComplete.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using Umbraco.Cms.Web;
using Umbraco.Cms.Web.Context;
using Umbraco.Cms.Web.Editors;
using Umbraco.Cms.Web.Model.BackOffice.Editors;
using Umbraco.Cms.Web.Mvc.ActionFilters;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Providers;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.MVC.Models;
using Umbraco.Framework;

namespace Umbraco.Forms.MVC.Controllers.Editors
{
    [Editor("4039EA90-2242-46CC-A250-BD98173C8192")]
    [SupportClientNotifications]
    public class WorkflowEditorController : StandardEditorController
    {
        public WorkflowEditorController(IBackOfficeRequestContext requestContext)
            : base(requestContext)
        {
        }

        public override ActionResult Edit(HiveId? id)
        {
            // Only wraps the id and its Guid into the model; no storage is read.
            Framework.Mandate.ParameterNotEmpty(id, "id");

            var model = new WorkflowEditorModel()
                            {
                                Id = id.Value,
                                Guid = id.Value.Value
                            };

            return View("Edit", model);
        }

        /// <summary>
        /// state is a FormState member name that is carried through the dialog and parsed in
        /// UpdateWorkFlow. formId ties a new workflow to its form.
        /// </summary>
        public ActionResult SetupDialog(Guid? guid, string state, Guid formId)
        {
            var model = new WorkflowSetupDialogModel
                            {
                                WorkflowId = guid,
                                State = state,
                                FormId = formId
                            };

            if (guid != null)
            {
                var storage = new WorkflowStorage();
                var wf = storage.GetWorkflow(guid.Value);
                storage.Dispose();
                model.Workflow = wf;
                model.Name = wf.Name;
                model.Active = wf.Active;
                // Reads Type.Id directly, so the stored workflow is expected to have a Type.
                model.Type = wf.Type.Id;
            }
            else
            {
                model.Active = true;
            }

            return View("Setup", model);
        }

        public ActionResult UpdateWorkFlow(WorkflowSetupDialogModel model)
        {
            // Here an empty Submit means redisplay, the reverse of the prevalue source editor. The
            // stored workflow is reattached because it is not part of the post.
            if (String.IsNullOrEmpty(model.Submit))
            {
                if (model.WorkflowId != null)
                {
                    var storage = new WorkflowStorage();
                    var wf = storage.GetWorkflow(model.WorkflowId.Value);
                    storage.Dispose();
                    model.Workflow = wf;
                }
                return View("Setup", model);
            }

            // The saved object is always built anew. On update, only the fields set below come
            // from the post and nothing is copied from the stored record.
            var workflow = Workflow.Create();
            workflow.Active = model.Active;
            workflow.Name = model.Name;
            workflow.ExecutesOn = (FormState)Enum.Parse(typeof(FormState), model.State);
            workflow.Form = model.FormId;
            workflow.Type = WorkflowTypeProviderCollection.Instance.GetProvider(model.Type);
            var workflowStorage = new WorkflowStorage();
            workflow.Settings.Clear();
            // Each key of the chosen type is written, empty when not posted. An uploaded file
            // under the same key overrides the text with its saved virtual path. No
            // ValidateSettings call precedes the save.
            foreach (var s in workflow.Type.Settings())
            {
                var valueConfig = string.Empty;
                if (Request["Setting_" + s.Key] != null)
                {
                    valueConfig = Request["Setting_" + s.Key];
                }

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

                workflow.Settings.Add(s.Key, valueConfig);
            }
            if (model.WorkflowId != null)
            {
                // Setting Id to the posted WorkflowId is what makes UpdateWorkflow overwrite the
                // existing record.
                workflow.Id = model.WorkflowId.Value;
                workflowStorage.UpdateWorkflow(workflow);
            }
            else
            {
                workflowStorage.InsertWorkflow(workflow);
            }
            workflowStorage.Dispose();

            return View("SetupComplete");
        }
    }
}
