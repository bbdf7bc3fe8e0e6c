/*
 * Renders and processes multi-step forms. The GET action resets per-visit state in Session and
 * TempData, loads the form by Guid or by string, builds a view model and, on a fresh first step,
 * opens a new record. The POST action validates the posted page's fields, raises FormValidate,
 * then saves through FormRecordSaver and moves the step forward, backward or to completion, where
 * it may redirect. Between requests it carries the step, record id and per-form sent flag in
 * TempData, and reads the current record from Session. Both actions pick a form-specific
 * Form.cshtml when one exists on disk, else the shared one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Web;
using System.Web.Mvc;
using umbraco.presentation;
using System.Web.Security;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Models;
using System.Web.Caching;
using System.Net.Mime;
using System.Text.RegularExpressions;
using Umbraco.Forms.Core.Extensions;
using System.Data.SqlTypes;
using Umbraco.Forms.Mvc.BusinessLogic;
using Umbraco.Forms.Core.Helpers;
using Umbraco.Forms.Core.Services;
using Umbraco.Web;
using Umbraco.Forms.Mvc.Attributes;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Data;
using Umbraco.Forms.Mvc.Models;
using Umbraco.Forms.Core.Data;

namespace Umbraco.Forms.Mvc.Controllers
{
    /// <summary>
    /// Controller for rendering forms
    /// </summary>
    public class FormRenderController : Controller
    {
        //Session keys
        private const string FormSentKey = "ContourFormSent";
        /// <summary>
        /// Written to TempData after each non-final step or Previous click; cleared on every GET.
        /// </summary>
        private const string FormStepKey = "ContourFormStep";
        /// <summary>
        /// Read at the start of each POST so the record id survives postbacks; cleared on every
        /// GET.
        /// </summary>
        private const string FormRecordIdKey = "ContourFormRecordId";

        /// <summary>
        /// Event that is fired when a form is validating
        /// </summary>
        public static event EventHandler<FormViewEventArgs> FormValidate;

        /// <summary>
        /// HttpGet controller action for rendering a form
        /// </summary>
        /// <returns>Partial view of form</returns>
        [HttpGet]
        public PartialViewResult ContourForm()
        {
            // The && chain short-circuits, so Membership.GetUser() is only called for an
            // authenticated user, and a non-null result is needed before reading ProviderUserKey.
            if (HttpContext.User != null && HttpContext.User.Identity.IsAuthenticated && Membership.GetUser() != null)
            {
                if (Session != null)
                    Session["ContourMemberKey"] = Membership.GetUser().ProviderUserKey;
            }
            else
            {
                if(Session != null)
                    Session["ContourMemberKey"] = null;
            }

            // A GET starts a new visit, so step and record ids left in TempData by an earlier
            // visit must not carry into the next POST.
            TempData[FormStepKey] = null;
            TempData[FormRecordIdKey] = null;

            if(Session != null)
                Session["currentContourRecord"] = null;

            // The parameters object is dynamic, so formGuid is resolved at run time.
            dynamic parameters = ViewData["UmbracoParameter"];
            string formGuid = parameters.formGuid;

            Guid formId;
            FormStorage fstore = new FormStorage();
            Form form = null;
            // A value that parses as a Guid is looked up by id; anything else goes to the string
            // overload of GetForm.
            if (GuidHelper.GuidTryParse(formGuid, out formId))
                form = fstore.GetForm(formId);
            else
                form = fstore.GetForm(formGuid);
            fstore.Dispose();

            if (form != null)
            {
                //Clear session for this formid - used when form has no "save" property handlers
                TempData[FormSentKey + form.Id.ToString()] = null;

                int formStep = 1;

                // Convert.ToInt32 throws a FormatException if the formstep value is not numeric.
                if(Request["formstep"] != null)
                    formStep = Convert.ToInt32(Request["formstep"]);

                FormViewModel model = new FormViewModel()
                {
                    FormId = form.Id,
                    FormStep = formStep
                };

                if (!string.IsNullOrEmpty(Request["recordGuid"]))
                    model.RecordId = Request["recordGuid"];

                // Called only after FormId, FormStep and RecordId are set on the model.
                model.Build();

                // Requesting a later step through formstep, or passing a recordGuid, skips this
                // and opens no record.
                if (formStep == 1 && string.IsNullOrEmpty(model.RecordId))
                {
                    //Create a new record on every get request of the form
                    RecordService rservice = new RecordService(form, true);
                    rservice.Open(true);
                }

                // For form id G this looks for ViewsPath/Forms/G/Form.cshtml and falls back to
                // ViewsPath/Form.cshtml.
                if (System.IO.File.Exists(Server.MapPath(String.Format("{0}/Forms/{1}/Form.cshtml", Config.ViewsPath, model.FormId))))
                    return PartialView(String.Format("{0}/Forms/{1}/Form.cshtml", Config.ViewsPath, model.FormId), model);
                else
                    return PartialView(String.Format("{0}/Form.cshtml", Config.ViewsPath), model);

            }
            else
            {
                // An unknown id or string ends the request with a plain Exception rather than a
                // view.
                throw new Exception("Please provide a valid form Id");
            }
        }

        /// <summary>
        /// HttpPost controller action that handles a form post
        /// </summary>
        /// <param name="model">Viewmodel from the form</param>
        /// <param name="captchaIsValid">Whether the captcha on the form was answered correctly</param>
        /// <returns>Action depending on form handling (redirect) or return current form view</returns>
        [HttpPost]
        [ValidateInput(false)]
        [ValidateCaptcha]
        [ValidateAntiForgeryToken]
        public ActionResult ContourForm(FormViewModel model, bool captchaIsValid)
        {
            // The flag is keyed per form id, so a finished submit of one form does not mark
            // another. bool.Parse reads the stored true back from its string form.
            var formSent = TempData[FormSentKey + model.FormId.ToString()];
            if (formSent != null && bool.Parse(formSent.ToString()))
                model.SubmitHandled = true;

            // Stays true when Previous is clicked, because only the validation branch reads
            // StoreRecordsLocally.
            bool storeRecords = true;

            if (model.SubmitHandled == false)
            {
                // Overrides any RecordId bound from the post with the one saved by the previous
                // POST's step branch.
                if (TempData[FormRecordIdKey] != null)
                {
                    //Get previously saved recordid from temp data cache so recordid doesn't change on postback
                    model.RecordId = TempData[FormRecordIdKey].ToString();
                }

                Form form;

                // A non-empty PreviousClicked means the user is going back, so this page is not
                // validated and can be left with invalid input.
                if (string.IsNullOrEmpty(model.PreviousClicked))
                {
                    //Server side validation for all incoming controls
                    using (FormStorage fstorage = new FormStorage())
                    {
                        form = fstorage.GetForm(model.FormId);
                        storeRecords = form.StoreRecordsLocally;
                        // FormStep is 1-based: step 2 validates Pages[1].
                        foreach (var fieldset in form.Pages[(model.FormStep - 1)].FieldSets)
                        {
                            //Validate
                            foreach (var field in fieldset.Fields)
                            {
                                Field associatedField = field;

                                //If file upload, get value from file collection
                                string incomingValue = String.Empty;
                                // For this field type the value is the uploaded file's name, not
                                // its content; it stays empty when no file is posted under the
                                // field id.
                                if (field.FieldTypeId == new Guid("84A17CF8-B711-46a6-9840-0E4A072AD000"))
                                {
                                    var fileCollection = HttpContext.Request.Files;
                                    if (fileCollection.Count > 0 && fileCollection.AllKeys.Contains(associatedField.Id.ToString()))
                                    {
                                        HttpPostedFileBase postedFile = null;
                                        postedFile = fileCollection[associatedField.Id.ToString()];
                                        incomingValue = postedFile.FileName;
                                    }

                                }
                                else
                                    incomingValue = HttpContext.Request[associatedField.Id.ToString()] ?? "";

                                string caption = field.Caption;
                                // A new Regex is built for every field; an empty pattern matches
                                // any input.
                                Regex regex = new Regex(field.RegEx);

                                // The pattern is only applied to non-empty values. A mismatch adds
                                // this error and skips the captcha, mandatory and field-type
                                // checks for that field.
                                if (regex.Match(incomingValue).Success == false && incomingValue != "")
                                {
                                    // The field's own message wins over the form's, as for the captcha and mandatory messages below.
                                    var errorMessage = string.IsNullOrEmpty(field.InvalidErrorMessage) ? form.InvalidErrorMessage : field.InvalidErrorMessage;
                                    // ParsePlaceHolders runs first, then {0} becomes the caption:
                                    // "{0} is not valid" with caption Email gives "Email is not
                                    // valid".
                                    ModelState.AddModelError(field.Id.ToString(), string.Format(errorMessage.ParsePlaceHolders(), field.Caption));
                                }
                                else
                                {
                                    //Captcha validation
                                    if (field.FieldTypeId == new Guid("4A2E8E12-9613-4720-9BCD-F9871262D6AC")) //if fieldtype == captcha
                                    {
                                        //Add custom error message if one is set
                                        var errorMessage = string.IsNullOrEmpty(field.InvalidErrorMessage) ? form.InvalidErrorMessage : field.InvalidErrorMessage;
                                        // The captcha field gets an error whenever captchaIsValid
                                        // is false, and still goes on to the mandatory and
                                        // field-type checks below.
                                        if (!captchaIsValid)
                                        {
                                            ModelState.AddModelError(field.Id.ToString(), string.Format(errorMessage.ParsePlaceHolders(), field.Caption));
                                        }
                                    }
                                    // A field with an enabled condition is never reported as
                                    // missing here. An empty mandatory field gets only the
                                    // required error and skips its field-type validation.
                                    if (field.Mandatory && incomingValue == "" && !field.Condition.Enabled)
                                    {
                                        var errorMessage = string.IsNullOrEmpty(field.RequiredErrorMessage) ? form.RequiredErrorMessage : field.RequiredErrorMessage;
                                        ModelState.AddModelError(field.Id.ToString(), string.Format(errorMessage.ParsePlaceHolders(), field.Caption));
                                    }
                                    else
                                    {
                                        // Must be set before Validate so the field type checks
                                        // this field's value.
                                        field.FieldType.AssociatedField = associatedField;
                                        List<Exception> validate = field.FieldType.Validate(HttpContext);
                                        if (validate != null)
                                        {
                                            foreach (Exception exception in validate)
                                            {
                                                // Each exception message is used as a format string,
                                                // with the caption filling {0}.
                                                ModelState.AddModelError(associatedField.Id.ToString(), String.Format(exception.Message, field.Caption));
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        //Fire event that the form has been validated
                        EventHandler<FormViewEventArgs> handler = FormValidate;
                        // Copying the event to a local first keeps a subscriber removed between
                        // the null check and the call from causing a NullReferenceException.
                        // Handlers run only after every field on the page is checked.
                        if (handler != null)
                        {
                            handler(this, new FormViewEventArgs(form));
                        }
                    }
                }

                // Saving needs a valid ModelState and no request value posted under the form's own
                // id. After a Previous click no field errors are added, so this usually passes.
                if (ModelState.IsValid && string.IsNullOrEmpty(Request[model.FormId.ToString()]))
                {
                    dynamic currentPage = ViewData["UmbracoNode"];
                    // UmbracoNode is dynamic, so currentPage.Id is bound at run time. The Previous
                    // flag and storeRecords are passed so the saver knows the direction and
                    // whether to store.
                    var saveData = FormRecordSaver.HandleContourFormSubmitWithoutRSStorage(model.FormId, model.RecordId, model.FormStep, currentPage.Id, ControllerContext, !string.IsNullOrEmpty(model.PreviousClicked), storeRecords);

                    // With three pages, submitting step 3 without Previous counts as the final
                    // submit.
                    if (saveData.Form.Pages.Count == model.FormStep && string.IsNullOrEmpty(model.PreviousClicked))
                    {
                        //Last step submitted
                        TempData[FormSentKey + model.FormId.ToString()] = true;
                        // The step moves past the last page and SubmitHandled is set, so the
                        // rebuilt model reflects a finished form.
                        model.FormStep++;
                        model.SubmitHandled = true;
                        model.RecordId = saveData.RecordId.ToString();

                        // A positive node id redirects there with the record id in the query
                        // string; otherwise the XPath branch is tried, and failing both the view
                        // is rendered.
                        if (saveData.Form.GoToPageOnSubmit > 0)
                        {
                            //Is set to go to node by id
                            ViewData["recordid"] = saveData.RecordId.ToString();
                            return Redirect(umbraco.library.NiceUrl(saveData.Form.GoToPageOnSubmit) + "?recordid=" + saveData.RecordId.ToString());
                        }
                        else if (!string.IsNullOrEmpty(saveData.Form.XPathOnSubmit) && umbraco.presentation.UmbracoContext.Current.PageId.HasValue)
                        {
                            //Is set to do xpath query
                            ViewData["recordid"] = saveData.RecordId.ToString();
                            // The XPath result must convert to an int node id; Convert.ToInt32
                            // throws if it does not.
                            return Redirect(umbraco.library.NiceUrl(Convert.ToInt32(Umbraco.Forms.Data.XpathExecutionHelper.GetResult(saveData.Form.XPathOnSubmit.ParsePlaceHolders()))) + "?recordid=" + saveData.RecordId.ToString());
                        }
                    }
                    else if (string.IsNullOrEmpty(model.PreviousClicked))
                    {
                        // The default is the next page, but a NextStep value overrides it: from
                        // step 2 with NextStep=4 the model goes to step 4.
                        model.FormStep++;
                        if (!string.IsNullOrEmpty(Request["NextStep"]))
                            model.FormStep = Int32.Parse(Request["NextStep"]);
                        model.RecordId = saveData.RecordId.ToString();
                        // The record id saved here is what the next POST reads back at its start.
                        TempData[FormStepKey] = model.FormStep;
                        TempData[FormRecordIdKey] = saveData.RecordId;
                    }
                    else
                    {
                        #region Previous button clicked

                        //Previous button clicked, move to previous step and keep the saveData
                        model.FormStep--;
                        // PrevStep overrides the default of one page back, just as NextStep does
                        // going forward.
                        if (!string.IsNullOrEmpty(Request["PrevStep"]))
                            model.FormStep = Int32.Parse(Request["PrevStep"]);
                        model.RecordId = saveData.RecordId.ToString();
                        TempData[FormStepKey] = model.FormStep;
                        TempData[FormRecordIdKey] = saveData.RecordId;

                        #endregion
                    }
                }
                // The record comes from Session, where the GET cleared it; it stays null if
                // nothing has been stored since.
                model.Record = (Session["currentContourRecord"] == null) ? null : (Record)Session["currentContourRecord"];
                // Rebuilt after the step and record id may have changed, so the view shows the new
                // step.
                model.Build();
            }
            // When the sent flag was already set, processing is skipped and the form renders
            // straight from the posted model.
            if (System.IO.File.Exists(Server.MapPath(String.Format("{0}/Forms/{1}/Form.cshtml", Config.ViewsPath, model.FormId))))
                return PartialView(String.Format("{0}/Forms/{1}/Form.cshtml", Config.ViewsPath, model.FormId), model);
            else
                return PartialView(String.Format("{0}/Form.cshtml", Config.ViewsPath), model);
        }

        /// <summary>
        /// HttpPost controller action that handles a form post without the anti forgery token check.
        /// </summary>
        /// <param name="model">Viewmodel from the form</param>
        /// <param name="captchaIsValid">Whether the captcha on the form was answered correctly</param>
        /// <returns>Action depending on form handling (redirect) or return current form view</returns>
        [ValidateInput(false)]
        [ValidateCaptcha]
        [HttpPost]
        public ActionResult ContourFormCsrfUnSave(FormViewModel model, bool captchaIsValid)
        {
            // Runs the full ContourForm post pipeline; this action carries no
            // ValidateAntiForgeryToken attribute, so no token is checked before it.
            return ContourForm(model, captchaIsValid); //pass the post on to the ContourForm action
        }
    }
}
