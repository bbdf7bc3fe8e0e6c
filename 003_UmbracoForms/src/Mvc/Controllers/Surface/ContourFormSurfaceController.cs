/*
 * Renders a multi-page form on the public site and handles each page's post. Between the POST and
 * the next render, state travels in TempData, which lasts one redirect: the step to show, the
 * record being filled, and a sent flag. ContourForm reads these to build FormViewModel and prefers
 * a per-form view file when one exists. HandleContourFormSubmit saves the page through
 * FormRecordSaver, sets the keys and redirects.
 */
using System;
using System.IO;
using System.Web.Mvc;
using System.Web.UI;
using Umbraco.Cms.Web.Surface;
using Umbraco.Forms.Data;
using Umbraco.Forms.MVC.Helpers;
using Umbraco.Forms.MVC.Models;
using Umbraco.Framework;
using Umbraco.Forms.Data.Storage;
using Umbraco.Framework.Context;
using Umbraco.Hive;

namespace Umbraco.Forms.MVC.Controllers.Surface
{
    [Surface("159F0BC3-E7A6-4832-ADBD-A1FD12442494")]
    public class ContourFormSurfaceController : SurfaceController
    {
        public IHiveManager Hive { get; set; }
        public IFrameworkContext FrameworkContext { get; set; }

        public ContourFormSurfaceController(IHiveManager hiveManager)
        {
            Hive = hiveManager;
            FrameworkContext = hiveManager.FrameworkContext;
        }

        /// <summary>
        /// Both actions must use these same keys for the state to pass from the post to the
        /// following render.
        /// </summary>
        private const string FormSentKey = "ContourFormSent";
        private const string FormStepKey = "ContourFormStep";
        private const string FormRecordIdKey = "ContourFormRecordId";

        [ChildActionOnly]
        public PartialViewResult ContourForm(string formId)
        {
            Guid guid;
            if (GuidHelper.GuidTryParse(formId, out guid))
            {
                var model = new FormViewModel();

                var storage = new FormStorage();
                model.Form = storage.GetForm(guid);
                storage.Dispose();
                model.FormId = model.Form.Id;

                // Defaults to page 1. A TempData step that is not an integer fails TryParse and
                // leaves it at 1.
                model.FormStep = 1;
                int currentStep = 1;
                if (TempData[FormStepKey] != null && int.TryParse(TempData[FormStepKey].ToString(), out currentStep))
                {
                    model.FormStep = currentStep;
                }

                // With a record id, the partly filled record is loaded so earlier pages keep their
                // values.
                if (TempData[FormRecordIdKey] != null)
                {
                    model.RecordId = TempData[FormRecordIdKey].ToString();
                    var record = new RecordStorage();
                    model.Record = record.GetRecord(new System.Guid(model.RecordId));
                    record.Dispose();
                }

                var sent = TempData[FormSentKey];
                // Matches the bool true stored on the last page, whose ToString is "True".
                if (sent != null && Boolean.Parse(sent.ToString()))
                {
                    model.SubmitHandled = true;
                }

                // A view named ContourForm.cshtml in a folder named after the form id replaces the
                // default partial for that form only.
                if (System.IO.File.Exists(Server.MapPath(string.Format("/App_Plugins/Packages/Contour/Views/Forms/{0}/ContourForm.cshtml", model.FormId))))
                {
                    return this.PartialView(string.Format("~/App_Plugins/Packages/Contour/Views/Forms/{0}/ContourForm.cshtml", model.FormId), model);
                }
                return PartialView(model);
            }
            throw new Exception("Please provide a valid form Id");
        }

        [HttpPost]
        public ActionResult HandleContourFormSubmit(FormViewModel model)
        {
            if (ModelState.IsValid)
            {

                var saveData = FormRecordSaver.HandleContourFormSubmit(model.FormId, model.RecordId, model.FormStep, ControllerContext);
                // With 3 pages, posting step 3 without contourPrefClicked marks the form sent, and
                // posting step 2 moves to step 3. The back marker on step 2, or even on step 3,
                // goes to the step before.
                if (saveData.Form.Pages.Count == model.FormStep && string.IsNullOrEmpty(Request["contourPrefClicked"]))
                {
                    TempData[FormSentKey] = true;
                    // An empty string, "string$_(null)" or "0" means there is no target page. The
                    // post then falls through to the current page with only the sent flag set.
                    if (saveData.Form.GoToPageOnSubmit !=  string.Empty && saveData.Form.GoToPageOnSubmit != "string$_(null)" && saveData.Form.GoToPageOnSubmit != "0")
                    {
                        // The record id travels in TempData under recordid for the target page.
                        TempData["recordid"] = saveData.RecordId;
                        return RedirectToUmbracoPage(new HiveId(saveData.Form.GoToPageOnSubmit));
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(Request["contourPrefClicked"]))
                    {
                        TempData[FormStepKey] = (model.FormStep + 1);
                        TempData[FormRecordIdKey] = saveData.RecordId;
                    }
                    else { 
                        TempData[FormStepKey] = (model.FormStep - 1);
                        TempData[FormRecordIdKey] = saveData.RecordId;
                    }
                }
            }
            else
            {
                // Invalid input re-renders the current page without redirecting, which keeps the
                // ModelState errors.
                return CurrentUmbracoPage();
            }
            return RedirectToCurrentUmbracoPage();
        }
    }
}
