/*
 * Renders a stored form page by page inside an ASP.NET Web Forms page and keeps a visitor's partly
 * filled record across requests through a cookie named per form. During init the control checks
 * that it sits inside an HtmlForm, makes sure the page has a ScriptManager, builds a RecordService
 * in GetCurrentService and then calls RenderUi. RenderUi binds the current page's fieldsets to a
 * repeater; RenderFieldset binds each fieldset's fields to a nested repeater, and RenderField
 * builds each field's editor, label and validators. The next and previous handlers move the
 * service between pages and render again. When the record is in an approval state, RenderUi clears
 * the cookie and redirects or shows the submit message instead of the fields.
 */
namespace Umbraco.Forms.UI.Usercontrols
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Umbraco.Forms.Core;

    using Umbraco.Forms.Core.Enums;
    using Umbraco.Forms.Core.Extensions;
    using Umbraco.Forms.Core.Services;
    using Umbraco.Forms.Data.Storage;

    using ControlsValidation= Umbraco.Forms.Core.Controls.Validation;

    using Umbraco.Forms.Data;

    
    public class RenderForm : UserControl
    {
        protected PlaceHolder ph_noFormWarning;
        protected PlaceHolder ph_styles;
        protected PlaceHolder placeholder;
        protected Literal pageCssClass;
        protected Literal pageName;
        protected ValidationSummary validationsummary;
        protected Repeater rpFieldsets;
        protected Button b_prev;
        protected Button b_next;
        protected PlaceHolder ph_messageOnSubmit;
        protected Literal lt_message;

        #region Properties
        private bool m_allowEditing = false;
        /// <summary>
        /// Either a GUID string, which loads the form by id, or any other string, which is passed
        /// to the storage lookup as it is.
        /// </summary>
        public string FormGuid { get; set; }
        /// <summary>
        /// Only when true can a record named in the "recordGuid" querystring be reopened in edit
        /// mode.
        /// </summary>
        public bool AllowEditing
        {
            get { return m_allowEditing; }
            set { m_allowEditing = value; }
        }
        /// <summary>
        /// A null value here or in the two button properties below falls back to the translated
        /// dictionary text with its first letter capitalised.
        /// </summary>
        public string SubmitButtonText { get; set; }       
        public string NextButtonText { get; set; }
        public string PreviousButtonText { get; set; }
        /// <summary>
        /// An empty or null value renders the page caption in an h4 element.
        /// </summary>
        public string PageNameTag {get;set;}
        #endregion
        /// <summary>
        /// This is used to store the session ID of the user
        /// </summary>
        private Guid sessionKey;

        /// <summary>
        /// Store the name of the session cookie used for storing our form reference
        /// so you can run multiple forms on one page
        /// </summary>
        private string formSessionKey;

        /// <summary>
        /// Shared state for every render and event handler; it stays null until GetCurrentService
        /// loads a form, and RenderUi does nothing while it is null.
        /// </summary>
        private RecordService formService;
        private List<Field> currentFields = new List<Field>();
        
        #region Events
        protected void RenderField(object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator items carry no field, so only data rows are handled.
            if (e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.Item)
            {
                Field field = (Field)e.Item.DataItem;
                FieldType fieldType = field.FieldType;
                // The field type is linked to this field and marked as rendered before its editor
                // is requested further down.
                fieldType.AssociatedField = field;
                fieldType.Rendered = true;

                // ensure that we load the settings for the field type so the sent to sql events
                // works as expected
                if (fieldType.SupportsPrevalues && field.PreValueSource != null)
                {
                    field.PreValueSource.Type.LoadSettings(field.PreValueSource);
                }

                // The item template must contain controls with these IDs; a missing one comes back
                // null and the first property set on it throws.
                Label label = (Label)e.Item.FindControl("label");
                Literal tooltip = (Literal)e.Item.FindControl("tooltip");
                Literal cssClass = (Literal)e.Item.FindControl("cssClass");
                PlaceHolder ph = (PlaceHolder)e.Item.FindControl("placeholder");

                //Mandatory Field Validator
                ControlsValidation.RequiredValidator required = (ControlsValidation.RequiredValidator)e.Item.FindControl("mandatory");
                // Both validators report against the label's ID.
                required.LabelControlToValidate = label.ID;

                //FieldType Validator
                ControlsValidation.RegexValidator regex = (ControlsValidation.RegexValidator)e.Item.FindControl("regex");
                regex.LabelControlToValidate = label.ID;

                //Set the label and tooltip
                if(field.FieldType.HideLabel)
                    label.Visible = false;
                else
                {
                    label.Text = field.Caption.ParsePlaceHolders();

                    // The indicator goes only on mandatory fields under SuffixMandatory, or only
                    // on optional fields under SuffixNotMandatory; any other indication type
                    // leaves the caption unchanged.
                    if (field.Mandatory && formService.Form.FieldIndicationType == FormFieldIndication.SuffixMandatory)
                    {
                        label.Text += " <span class=\"contourIndicator\">" + dictionary(formService.Form.Indicator) + "</span>";
                    }
                    if (!field.Mandatory && formService.Form.FieldIndicationType == FormFieldIndication.SuffixNotMandatory)
                    {
                        label.Text += " <span class=\"contourIndicator\">" + dictionary(formService.Form.Indicator) + "</span>";
                    }                    
                }

                // ToolTip must not be null, since its Length is read.
                if (field.ToolTip.Length > 0)
                    tooltip.Text = "<small>" + dictionary(field.ToolTip) + "</small>";

                //Add prevalues
                if (field.Values.Count > 0)
                    fieldType.Values = field.Values;

                //Render field UI, and validators
                WebControl input = fieldType.Editor;
                // Hyphens are not allowed in ASP.NET control IDs, so a field id such as "ab-cd"
                // becomes "ab_cd".
                input.ID = field.Id.ToString().Replace("-", "_");

                if (field.FieldType.HideField)
                    input.Visible = false;

                // The input has to be in the tree with its ID set before the label and validators
                // refer to that ID.
                ph.Controls.Add(input);
                label.AssociatedControlID = input.ID;


                //Configure mandatory field Validator
                if (field.Mandatory && !field.FieldType.HideField)
                {
                    // The group is this control's ClientID, the same group that the next button
                    // and nextPage use, so several forms on one page validate independently.
                    required.ValidationGroup = this.ClientID;
                    required.ControlToValidate = input.ID;
                    required.Visible = true;

                    var requiredErrorMessage = formService.Form.RequiredErrorMessage;
                    if (!string.IsNullOrEmpty(field.RequiredErrorMessage))
                        requiredErrorMessage = field.RequiredErrorMessage;
                    //Set error message in code-behind since it needs to parse the custom string format templates in the data layer for both form and field
                    required.ErrorMessage = string.Format(dictionary(requiredErrorMessage), dictionary(field.Caption));
                    
                    // With Display set to None, no inline message appears, but the validator still
                    // counts toward Page.IsValid and the validation summary.
                    if (formService.Form.HideFieldValidation)
                        required.Display = ValidatorDisplay.None;
                }

                //Configure FieldType Validator
                if (!string.IsNullOrEmpty(field.RegEx) && !field.FieldType.HideField)
                {
                    regex.ValidationGroup = this.ClientID;
                    regex.ControlToValidate = input.ID;
                    regex.ValidationExpression = dictionary(field.RegEx);
                    regex.Visible = true;

                    var invalidErrorMessage = formService.Form.InvalidErrorMessage;
                    if (!string.IsNullOrEmpty(field.InvalidErrorMessage))
                        invalidErrorMessage = field.InvalidErrorMessage;
                    regex.ErrorMessage = string.Format(dictionary(invalidErrorMessage), dictionary(field.Caption));
                        
                    if (formService.Form.HideFieldValidation)
                        regex.Display = ValidatorDisplay.None;
                }
                
                // The class list joins the editor's own class, the caption and the field type's
                // class name, and the flags below are appended to it.
                cssClass.Text = input.CssClass + " " + field.Caption.XmlName() + " " + fieldType.GetType().Name.XmlName();

                if (field.Mandatory)
                    cssClass.Text += " mandatory";

                if (!string.IsNullOrEmpty(field.RegEx))
                    cssClass.Text += " hasvalidator";

                // ItemIndex counts from zero, so the second, fourth and later even-numbered rows
                // (index 1, 3, ...) get "alternating".
                bool evenItem = e.Item.ItemIndex % 2 == 0;

                if (!evenItem)
                    cssClass.Text += " alternating";
            }
        }

        protected void RenderFieldset(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.Item)
            {
                FieldSet fieldSet = (FieldSet)e.Item.DataItem;

                Literal legend = (Literal)e.Item.FindControl("legend");
                Literal cssClass = (Literal)e.Item.FindControl("cssClass");

                Repeater rpFields = (Repeater)e.Item.FindControl("rpFields");

                // With an empty caption the legend and class literals keep their template values.
                if (fieldSet.Caption.Length > 0)
                {
                    legend.Text = "<legend>" + fieldSet.Caption.ParsePlaceHolders() + "</legend>";

                    //Set CSS for fieldset (useful for styling columns with CSS)
                    cssClass.Text = fieldSet.Caption.XmlName();
                }

                // Binding per fieldset raises the nested repeater's item events for just this
                // fieldset's fields.
                rpFields.DataSource = fieldSet.Fields;
                rpFields.DataBind();
            }
        }

        protected void nextPage(object sender, EventArgs e)
        {
            // Only this control's validation group is checked, and the service moves forward only
            // when it passes.
            Page.Validate(this.ClientID);
            if(Page.IsValid)
            {
                formService.NextPage();
                RenderUi();
            }
        }

        protected void prevPage(object sender, EventArgs e)
        {
            // Going back runs no validation, so the visitor can return to an earlier page even if
            // the current one is incomplete.
            formService.PreviousPage();
            RenderUi();
        }



        #endregion

        #region Has Form
        /// <summary>
        /// Make sure the formperson is actually running in a HTML form!
        /// </summary>
        /// <returns></returns>
        private bool hasForm()
        {
            // Walks up the parent chain. The type comparison is exact, so only a control whose
            // runtime type is HtmlForm counts.
            Control ctrl = this;
            while (ctrl != null)
            {
                if(ctrl.GetType() == typeof(HtmlForm))
                    return true;
                if (ctrl.Parent == null)
                    break;
                ctrl = ctrl.Parent;
            }

            return false;
        }
        #endregion


        protected override void OnInit(EventArgs e)
        {
            // Without an enclosing form, only the warning is shown, and no service is built or
            // rendered.
            if (!hasForm())
            {
                ph_noFormWarning.Visible = true;
                return;
            }

            // A page may hold only one ScriptManager, so one is added only when none is present.
            if (ScriptManager.GetCurrent(Page) == null)
            {
                ScriptManager manager = new ScriptManager();
                placeholder.Controls.Add(manager);
            }

            // Without a form key the whole form area stays hidden.
            if (!string.IsNullOrEmpty(this.FormGuid))
            {
                GetCurrentService();
                RenderUi();
            }
            else
            {
                placeholder.Visible = false;
            }
        }

        /// <summary>
        /// Builds a service around the approved record, deletes it, then disposes the service.
        /// </summary>
        void RecordService_RecordApproved(object sender, RecordEventArgs e)
        {
            //remove saved record from db if record is approved
            RecordService recordService = new RecordService(e.Record, true);
            recordService.Delete();
            recordService.Dispose();
        }

        private void RenderUi()
        {
            bool renderFormHtml = true;
            bool afterLastPage = false;

            if (formService != null)
            {
                //Set form state CSS class
                switch (formService.Record.State)
                {
                    case FormState.Approved:
                    case FormState.NotApproved:
                    case FormState.WaitingForApproval:
                        renderFormHtml = false;
                        break;
                }
                if (renderFormHtml)
                {
                    // attach the stylesheet if it is allowed
                    if (!formService.Form.DisableDefaultStylesheet)
                    {
                        HtmlLink stylesheet = new HtmlLink();
                        // The stylesheet path is built on the Umbraco root path from
                        // GlobalSettings.
                        stylesheet.Href = umbraco.GlobalSettings.Path + "/plugins/umbracoContour/css/defaultform.css";
                        stylesheet.Attributes.Add("rel", "stylesheet");
                        stylesheet.Attributes.Add("type", "text/css");


                        // if we have a header on the page then make sure we attach it to the header
                        // otherwise just set it within the div at the top of the form
                        if (Page.Header != null)
                        {
                            // Placed in the head when the page has a runat=server head, otherwise
                            // inside the control's own style placeholder.
                            Page.Header.Controls.Add(stylesheet);
                        }
                        else
                        {
                            ph_styles.Controls.Add(stylesheet);
                        }
                    }

                    if (formService.Form.ShowValidationSummary)
                    {
                        validationsummary.Enabled = true;
                        // The summary collects only this control's validators.
                        validationsummary.ValidationGroup = this.ClientID;
                    }

                    string submit = SubmitButtonText ?? capitalizeFirst(dictionary("#submit"));
                    string next = NextButtonText ?? capitalizeFirst(dictionary("#next"));
                    string prev = PreviousButtonText ?? capitalizeFirst(dictionary("#prev"));

                    // On the last page the next button doubles as the submit button, with an extra
                    // CSS class.
                    if (formService.OnLastPage)
                    {
                        b_next.Text = submit;
                        b_next.CssClass = "contourButton contourNext contourSubmit";
                    }
                    else
                    {
                        b_next.Text = next;
                        b_next.CssClass = "contourButton contourNext";
                    }

                    b_prev.Text = prev;
                    // There is no previous page on the first one, so that button is hidden there.
                    b_prev.Visible = !formService.OnFirstPage;
                    b_next.ValidationGroup = this.ClientID;
                    
                    placeholder.Visible = true;
                    
                    if (formService.CurrentPage.Caption.Length > 0)
                        pageName.Text = string.Format("<{0} class='contourPageName'>{1}</{0}>", string.IsNullOrEmpty(PageNameTag)?"h4":PageNameTag, formService.CurrentPage.Caption.ParsePlaceHolders());
                    else
                        pageName.Text = "";

                    //Set CSS for page (useful for styling individual pages)
                    pageCssClass.Text = "class=\"" + formService.Form.Name.XmlName() + " " + formService.CurrentPage.Caption.XmlName() + "\"";

                    // Binding raises the fieldset repeater's item events, which fill in each
                    // fieldset and its fields.
                    rpFieldsets.DataSource = formService.CurrentPage.FieldSets;
                    rpFieldsets.DataBind();

                    //Hide message-div
                    ph_messageOnSubmit.Visible = false;

                    // if we have not been able to create an id for our form then we just need to exit
                    // the rest of the form rendering
                    if (formService.Record.Id != Guid.Empty)
                    {
                        // create our session cookie to allow us to find the form record after a page refresh
                        HttpCookie formCookie = new HttpCookie(formSessionKey);
                        // Every render rewrites the cookie with an expiry one hour from now, so a
                        // visitor can resume within an hour of the last page shown.
                        formCookie.Expires = DateTime.Now.AddHours(1);
                        formCookie.Value = formService.Record.Id.ToString();
                        Response.Cookies.Add(formCookie);
                    }
                }
                else
                {
                    if (!afterLastPage)
                    {
                        //Complete actions setup on form, then redirect or show onsubmit message
                        int redirectPageID = formService.Form.GoToPageOnSubmit;
                        string submitMessage = StringHelper.ParsePlaceHolders(HttpContext.Current, formService.Record, formService.Form.MessageOnSubmit);
                        string redirectXPath = formService.Form.XPathOnSubmit;

                        // Clears the edit-mode flag that GetCurrentService stores in session for
                        // this record.
                        Session.Remove(formService.Record.Id + "_editMode");
                        string recordGuid = formService.Record.Id.ToString();
                        // The values needed below are copied out first, because the service is
                        // released here.
                        formService = null;

                        if (formSessionKey != null)
                        {
                            // remove the form cookie
                            Response.Cookies[formSessionKey].Value = null;
                            // A past expiry makes the browser drop the cookie, so the next visit
                            // starts a new record.
                            Response.Cookies[formSessionKey].Expires = DateTime.Now.AddDays(-1);
                        }

                        // A redirect page id takes priority over the XPath setting, and the record
                        // id travels in the "recordid" querystring.
                        if (redirectPageID > 0)
                            Response.Redirect(umbraco.library.NiceUrl(redirectPageID) + "?recordid=" + recordGuid);
                        else if (!string.IsNullOrEmpty(redirectXPath) && umbraco.presentation.UmbracoContext.Current.PageId.HasValue)
                        {
                            // The XPath result is converted to an integer page id before the URL
                            // is built; a result that cannot be converted throws.
                            Response.Redirect(umbraco.library.NiceUrl(Convert.ToInt32(XpathExecutionHelper.GetResult(redirectXPath))) + "?recordid=" + recordGuid);
                        }
                        else
                        {
                            placeholder.Visible = false;
                            ph_messageOnSubmit.Visible = true;

                            // Plain-text messages get their line breaks converted, while messages
                            // containing angle brackets are treated as HTML and left as they are.
                            if (!string.IsNullOrEmpty(submitMessage) && !submitMessage.Contains('<') && !submitMessage.Contains('>'))
                                submitMessage = umbraco.library.ReplaceLineBreaks(submitMessage);

                            lt_message.Text = submitMessage;
                        }
                    }
                }
            }
        }

        private string capitalizeFirst(string word)
        {
            // For example, "submit" becomes "Submit"; a one-character word is fully uppercased,
            // and an empty string comes back empty.
            if (word.Length > 1)
            {
                return Char.ToUpper(word[0]) + word.Substring(1);
            }
            return word.ToUpper();
        }

        #region Getting fields/pages

        /// <summary>
        /// This method initialises our form service.
        /// </summary>
        public void GetCurrentService()
        {
            Guid foundGuid;
            FormStorage storage = new FormStorage();
            Form currentForm = null;

            // A string that parses as a GUID loads the form by id; any other string is used as a
            // lookup key.
            if(GuidHelper.GuidTryParse(FormGuid, out foundGuid))
            {
                currentForm = storage.GetForm(new Guid(FormGuid));
            }
            else 
            {
                currentForm = storage.GetForm(FormGuid);
            }

            storage.Dispose();

            // On failure the error goes into the style placeholder, the fields are hidden and
            // formService stays null.
            if (currentForm == null || currentForm.Id == Guid.Empty)
            {
                Literal errorMsg = new Literal() {Text = "<div class='contourErrorMessage'>Form could not be loaded, form is either missing or damaged</div>"};
                ph_styles.Controls.Add(errorMsg);

                placeholder.Visible = false;
            }
            else
            {
                // get our form cookie identifier
                formSessionKey = RecordService.GetCookieReference(currentForm);

                // try and get our form session
                string rec = umbraco.library.RequestCookies(formSessionKey);

                // attempt to get the record based on the querystring
                string recordGuidQuerystring = umbraco.library.RequestQueryString("recordGuid"); // get our querystring guid

                // we have a cookie value so try and find our form
                if (!string.IsNullOrEmpty(rec) && GuidHelper.GuidTryParse(rec, out sessionKey))
                {
                    // we have a session so we need to resume the form from where
                    // we left off

                    RecordStorage recordStorage = new RecordStorage();
                    // get the record based on the session id
                    Record currentRecord = recordStorage.GetRecord(sessionKey);
                    // Storage is disposed as soon as the record is read, because the service gets
                    // the record object directly.
                    recordStorage.Dispose();

                    // initiate our user session so that we can keep track
                    // of which fields and pages we have been to
                    formService = new RecordService(currentForm, currentRecord, true);

                    // set our edit mode
                    if (Session[currentRecord.Id + "_editMode"] != null)
                        if ((bool)Session[currentRecord.Id + "_editMode"])
                            formService.EditMode = true;

                    // get our record for the current session
                    formService.Resume();
                }
                else if (m_allowEditing && !string.IsNullOrEmpty(recordGuidQuerystring))
                {
                    RecordStorage recordStorage = new RecordStorage();
                    // get the record based on the querystring guid
                    Record currentRecord = recordStorage.GetRecord(new Guid(recordGuidQuerystring));
                    recordStorage.Dispose();

                    formService = new RecordService(currentForm, currentRecord, true);

                    // we put the form into edit mode
                    formService.EditMode = true;
                    // The flag is stored so that later requests, which resume from the cookie,
                    // stay in edit mode.
                    Session[currentRecord.Id + "_editMode"] = true;


                    // set the form to the first page
                    formService.Resume(0);
                }
                else
                {
                    // just a normal new form rendering
                    formService = new RecordService(currentForm, true);
                    // A fresh record is created, and its id is written to the cookie during the
                    // next RenderUi.
                    formService.Open(true);
                }
            }
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Button keys such as "#submit", as well as captions, tooltips, indicators, regexes and
        /// error templates, all pass through the dictionary lookup.
        /// </summary>
        private static string dictionary(string text)
        {
            return DictionaryHelper.GetText(text);
        }
        #endregion
    }
}
