/*
 * Loads and saves one back-office user's form permissions. These are four global management flags
 * plus an access row for each form. Edit reads the flags from UserSecurityStorage and falls back
 * to all-on for an administrator who has no stored row. The POST action binds the model and passes
 * it to ProcessSubmit, which upserts the flag row, then upserts per-form rows from raw request
 * fields, and finally redirects to Edit so a refresh does not repost. Each storage object is
 * created, used and disposed within a single action.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using Umbraco.Cms.Web;
using Umbraco.Cms.Web.Context;
using Umbraco.Cms.Web.Editors;
using Umbraco.Cms.Web.Model.BackOffice.Editors;
using Umbraco.Cms.Web.Mvc.ActionFilters;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.MVC.Models;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Core;
using Umbraco.Framework;

namespace Umbraco.Forms.MVC.Controllers.Editors
{
    [Editor("DA750B28-5EED-4C1A-9FE4-D2CFC799A956")]
    [SupportClientNotifications]
    public class FormsSecurityEditorController : StandardEditorController
    {
        public FormsSecurityEditorController(IBackOfficeRequestContext requestContext)
            : base(requestContext)
        {
        }

        /// <summary>
        /// Builds the view model for the user in id, and nothing is written here. Stored flags win
        /// over the admin fallback. A non-admin with no row keeps whatever values a new
        /// FormsSecurityEditorModel starts with.
        /// </summary>
        public override ActionResult Edit(HiveId? id)
        {
            Framework.Mandate.ParameterNotEmpty(id, "id");
            var model = new FormsSecurityEditorModel();
            model.UserId = id.Value;

            var storage = new UserSecurityStorage();
            // Rows are keyed by the HiveId's string form. ProcessSubmit writes the same format
            // into User, so a saved row is found again on the next Edit.
            var usec = storage.GetUserSecurity(id.Value.ToString());
            storage.Dispose();
            if (usec.Any())
            {
                // Only the first row is used if several exist for the user.
                model.ManageDataSources = usec.First().ManageDataSources;
                model.ManageForms = usec.First().ManageForms;
                model.ManagePreValueSources = usec.First().ManagePreValueSources;
                model.ManageWorkflows = usec.First().ManageWorkflows;
            }
            else if (Security.IsUserAdmin(id.Value))
            {
                model.ManageDataSources = true;
                model.ManageForms = true;
                model.ManagePreValueSources = true;
                model.ManageWorkflows = true;
            }

            return View("Edit", model);
        }

        /// <summary>
        /// Posts to the same Edit URL as the GET. Request validation is off so field values
        /// containing markup reach the binder.
        /// </summary>
        [ValidateInput(false)]
        [ActionName("Edit"), Save, HttpPost]
        public ActionResult EditForm(FormsSecurityEditorModel model)
        {
            Framework.Mandate.ParameterNotNull(model, "model");
            // TryUpdateModel's result is not checked, so saving goes ahead even when binding
            // reports errors.
            TryUpdateModel(model);

            return ProcessSubmit(model);
        }

        private System.Web.Mvc.ActionResult ProcessSubmit(FormsSecurityEditorModel model)
        {
            Framework.Mandate.ParameterNotNull(model, "model");

            var storage = new UserSecurityStorage();
            var usec = storage.GetUserSecurity(model.Id.ToString());
            UserSecurity up = null;
            if (usec.Any())
            {
                up = usec.First();
            }
            if (up == null)
            {
                up = UserSecurity.Create();
                up.User = model.Id.ToString();
                up.ManageDataSources = model.ManageDataSources;
                up.ManagePreValueSources = model.ManagePreValueSources;
                up.ManageWorkflows = model.ManageWorkflows;
                up.ManageForms = model.ManageForms;

                storage.InsertUserSecurity(up);
            }
            else
            {
                up.User = model.Id.ToString();
                up.ManageDataSources = model.ManageDataSources;
                up.ManagePreValueSources = model.ManagePreValueSources;
                up.ManageWorkflows = model.ManageWorkflows;
                up.ManageForms = model.ManageForms;

                storage.UpdateUserSecurity(up);
            }
            storage.Dispose();

            var formStorage = new UserFormSecurityStorage();
            foreach (var f in model.AllForms)
            {
                // A form is processed only when the request carries a field named exactly its id.
                // Forms in AllForms without that key keep their stored row untouched.
                if (Request[f.Id.ToString()] != null)
                {
                    var userSec = formStorage.GetUserFormSecurity(model.Id.ToString(), f.Id);
                    // A flag is true only for the exact string "true". An absent field, "false" or
                    // "True" all give false, because the string comparison is case-sensitive.
                    var hasAccess = Request["HasAccess_" + f.Id.ToString()] != null && Request["HasAccess_" + f.Id.ToString()] == "true";
                    var allowInEditor = Request["AllowInEditor_" + f.Id.ToString()] != null && Request["AllowInEditor_" + f.Id.ToString()] == "true";
                    // AccessType_<id> must hold a FormSecurityType member name. Enum.Parse throws
                    // when it is missing or unknown, which ends the request after the rows already
                    // saved.
                    var formType = (FormSecurityType)Enum.Parse(typeof(FormSecurityType), Request["AccessType_" + f.Id.ToString()]);
                    if (userSec.Any())
                    {
                        var item = userSec.First();
                        item.HasAccess = hasAccess;
                        item.SecurityType = formType;
                        item.Form = f.Id;
                        item.User = model.Id.ToString();
                        item.AllowInEditor = allowInEditor;
                        formStorage.UpdateUserFormSecurity(item);
                    }
                    else
                    {
                        var userFormSecurity = UserFormSecurity.Create();
                        userFormSecurity.HasAccess = hasAccess;
                        userFormSecurity.SecurityType = formType;
                        userFormSecurity.Form = f.Id;
                        userFormSecurity.AllowInEditor = allowInEditor;
                        userFormSecurity.User = model.Id.ToString();
                        formStorage.InsertUserFormSecurity(userFormSecurity);
                    }
                }
            }
            formStorage.Dispose();

            Notifications.Add(new NotificationMessage("Success", "Contour security saved", NotificationType.Success));
            // Redirects by user id so the GET Edit reloads what was just stored.
            return RedirectToAction("Edit", new {id = model.Id});
        }
    }
}
