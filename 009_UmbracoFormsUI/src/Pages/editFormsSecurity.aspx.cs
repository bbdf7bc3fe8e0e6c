/*
 * Edits the permissions of the back-office user whose id comes from the "userid" request value:
 * four global manage flags and, for each form, access, access type and editor permission. OnInit
 * runs first, loading the user and building one set of controls per form, with IDs made of a
 * prefix plus the form id. Page_Load then loads the user's global security record into us and, on
 * the first request only, fills the four checkboxes. Saving writes the global record and then one
 * per-form record for each form whose controls can be found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Umbraco.Forms.Data.Storage;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.UI.Pages
{
    public class editFormsSecurity : ContourBasePage
    {
        /// <summary>
        /// The user's stored global security record, or null when none exists; save_Click inserts a
        /// new one in that case.
        /// </summary>
        private UserSecurity us;
        /// <summary>
        /// Set in OnInit and read in Page_Load, which relies on OnInit having run first in the page
        /// life cycle.
        /// </summary>
        private umbraco.BusinessLogic.User user;

        protected umbraco.uicontrols.UmbracoPanel Panel1;
        protected umbraco.uicontrols.Pane paneMainSettings;
        protected umbraco.uicontrols.PropertyPanel ppManageDataSources;
        protected CheckBox cbManageDataSources;
        protected umbraco.uicontrols.PropertyPanel ppManagePreValueSources;
        protected CheckBox cbManagePreValueSources;
        protected umbraco.uicontrols.PropertyPanel ppManageWorkflows;
        protected CheckBox cbManageWorkflows;
        protected umbraco.uicontrols.PropertyPanel ppManageForms;
        protected CheckBox cbManageForms;
        protected UpdatePanel UpdatePanel1;
        protected PlaceHolder phFormSettings;

        protected void Page_Load(object sender, EventArgs e)
        {
            UserSecurityStorage ss = new UserSecurityStorage();
            List<UserSecurity> uss = ss.GetUserSecurity(Request["userid"]);
            ss.Dispose();

            // Only the first returned record is used.
            if (uss.Count > 0)
            {
                us = uss[0];
            }

            // Checkbox values are set only on the first request, so posted values are kept on
            // postbacks.
            if (!IsPostBack)
            {
                if (us != null)
                {
                    cbManageDataSources.Checked = us.ManageDataSources;
                    cbManagePreValueSources.Checked = us.ManagePreValueSources;
                    cbManageWorkflows.Checked = us.ManageWorkflows;
                    cbManageForms.Checked = us.ManageForms;
                }
                else
                {
                    // With no stored record, admins start with all four boxes checked and other
                    // users with all of them unchecked.
                    if (user.IsAdmin())
                    {
                        cbManageDataSources.Checked = true;
                        cbManagePreValueSources.Checked = true;
                        cbManageWorkflows.Checked = true;
                        cbManageForms.Checked = true;
                    }
                }
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);


            ImageButton ib = Panel1.Menu.NewImageButton();
            ib.ImageUrl = umbraco.GlobalSettings.Path + "/images/editor/save.gif";
            ib.AlternateText = "Save";
            ib.Click += new ImageClickEventHandler(save_Click);

            if (Config.IsInBeta())
            {
                ImageButton ib2 = Panel1.Menu.NewImageButton();
                ib2.ID = "bugreport";
                ib2.ImageUrl = umbraco.GlobalSettings.Path + "/plugins/umbracoContour/images/icon_bug.gif";
                ib2.AlternateText = "report bug";
                ib2.OnClientClick = "window.open('http://support.example/contour-bug-submission');return false;";
            }


            //create forms
            FormStorage fs = new FormStorage();
            UserFormSecurityStorage uss = new UserFormSecurityStorage();

            List<Form> forms = fs.GetAllForms().OrderBy(f => f.Name).ToList();
            // All per-form records for this user, used below to preset each form's controls.
            List<UserFormSecurity> ufss = uss.GetAllUserFormSecurity(Request["userid"]);

            //get the user
            user = umbraco.BusinessLogic.User.GetUser(int.Parse(Request["userid"]));

            foreach (Form f in forms)
            {
                //add headers
                phFormSettings.Controls.Add(new LiteralControl("<h2 class=\"propertypaneTitel\">" + HttpUtility.HtmlEncode(f.Name) + "</h2>"));

                umbraco.uicontrols.Pane pn = new umbraco.uicontrols.Pane();

                umbraco.uicontrols.PropertyPanel ppHasAccess = new umbraco.uicontrols.PropertyPanel();
                ppHasAccess.Text = "Has Access";

                //add controls
                CheckBox cb = new CheckBox();
                // The prefix-plus-form-id IDs let cbHasAccess_CheckedChanged and save_Click find
                // the matching controls again. The handler recovers the form id by stripping the
                // prefix.
                cb.ID = "hasaccess" + f.Id.ToString();
                // Toggling access posts back at once, so the handler can enable or disable the
                // form's other two controls.
                cb.AutoPostBack = true;
                cb.CheckedChanged += new EventHandler(cbHasAccess_CheckedChanged);

                //add a allow in editor checkbox
                umbraco.uicontrols.PropertyPanel ppAllowInEditor = new umbraco.uicontrols.PropertyPanel();
                ppAllowInEditor.Text = "Allow in editor";
                CheckBox cbAllowInEditor = new CheckBox();
                cbAllowInEditor.ID = "alloweditor" + f.Id.ToString();

                umbraco.uicontrols.PropertyPanel ppAccessType = new umbraco.uicontrols.PropertyPanel();
                ppAccessType.Text = "Access Type";

                DropDownList ddlAccessTypes = new DropDownList();
                ddlAccessTypes.ID = "accesstype" + f.Id.ToString();
                // Each FormSecurityType name serves as both text and value, so save_Click can turn
                // the selection back into the enum with Enum.Parse.
                foreach (FormSecurityType ft in Enum.GetValues(typeof(FormSecurityType)))
                {
                    ddlAccessTypes.Items.Add(new ListItem(ft.ToString(), ft.ToString()));
                }
                if (!IsPostBack)
                {
                    //is there any settings for this user/form combo
                    if (ufss.Where(sec => sec.Form == f.Id).Count() > 0)
                    {
                        // Single throws if the user has more than one record for the same form.
                        UserFormSecurity ufs = ufss.Where(sec => sec.Form == f.Id).Single();

                        cb.Checked = ufs.HasAccess;
                        cbAllowInEditor.Checked = ufs.AllowInEditor;
                        ddlAccessTypes.SelectedValue = ufs.SecurityType.ToString();
                    }
                    else
                    {
                        //is the user an admin?
                        
                            cb.Checked = user.IsAdmin();
                            // Without a stored record, admins get access and editor permission by
                            // default, and the access type stays on the first enum value.
                            cbAllowInEditor.Checked = user.IsAdmin();
                    }
                    //disable ddlaccesstype if has access is false
                    if (!cb.Checked)
                    {
                        // These controls start disabled only on the first request; later changes
                        // go through cbHasAccess_CheckedChanged.
                        ddlAccessTypes.Enabled = false;
                        cbAllowInEditor.Enabled = false;
                    }
                }

                //add controls
                ppHasAccess.Controls.Add(cb);
                ppAccessType.Controls.Add(ddlAccessTypes);

                ppAllowInEditor.Controls.Add(cbAllowInEditor);

                pn.Controls.Add(ppHasAccess);
                pn.Controls.Add(ppAccessType);

                pn.Controls.Add(ppAllowInEditor);

                //add the pane to the placeholde
                phFormSettings.Controls.Add(pn);
            }

            fs.Dispose();
            uss.Dispose();
        }

        void cbHasAccess_CheckedChanged(object sender, EventArgs e)
        {
            // Removes the "hasaccess" prefix from the checkbox ID and parses the rest as the form
            // Guid.
            Guid formGuid = new Guid(((CheckBox)sender).ID.Replace("hasaccess", ""));

            // Both lookups are null-checked, so a control that cannot be found is left as it is.
            Control c = phFormSettings.FindControl("accesstype" + formGuid);
            if (c != null)
                ((DropDownList)c).Enabled = ((CheckBox)sender).Checked;

            Control c1 = phFormSettings.FindControl("alloweditor" + formGuid);
            if (c1 != null)
                ((CheckBox)c1).Enabled = ((CheckBox)sender).Checked;
        }

        void save_Click(object sender, ImageClickEventArgs e)
        {
            //save the usersecurity settings
            UserSecurityStorage ss = new UserSecurityStorage();
            // us comes from Page_Load, which runs before this click handler on the postback. When
            // it is null, a new record is created and inserted; otherwise the loaded one is
            // updated.
            if (us == null)
            {
                us = UserSecurity.Create();
                us.User = Request["userid"];
                us.ManageDataSources = cbManageDataSources.Checked;
                us.ManagePreValueSources = cbManagePreValueSources.Checked;
                us.ManageWorkflows = cbManageWorkflows.Checked;
                us.ManageForms = cbManageForms.Checked;
                ss.InsertUserSecurity(us);
            }
            else
            {
                us.ManageDataSources = cbManageDataSources.Checked;
                us.ManagePreValueSources = cbManagePreValueSources.Checked;
                us.ManageWorkflows = cbManageWorkflows.Checked;
                us.ManageForms = cbManageForms.Checked;
                ss.UpdateUserSecurity(us);
            }
            ss.Dispose();
            //be nice and save the rights....
            UserFormSecurityStorage uss = new UserFormSecurityStorage();
            FormStorage cs = new FormStorage();
            // Forms are read again here, so a form added after the controls were built has no
            // matching controls and is skipped by the null check below.
            foreach (Form f in cs.GetAllForms().OrderBy(f => f.Name).ToList())
            {
                Control c = phFormSettings.FindControl("hasaccess" + f.Id);
                Control c1 = phFormSettings.FindControl("accesstype" + f.Id);
                Control c2 = phFormSettings.FindControl("alloweditor" + f.Id);

                if (c != null && c1 != null && c2 != null)
                {
                    bool hasAccess = ((CheckBox)c).Checked;
                    bool alloweditor = ((CheckBox)c2).Checked;
                    FormSecurityType fst = (FormSecurityType)Enum.Parse(typeof(FormSecurityType), ((DropDownList)c1).SelectedValue);

                    List<UserFormSecurity> sec = uss.GetUserFormSecurity(Request["userid"], f.Id);
                    // The first existing record for this user and form is updated; if there is
                    // none, a new record is inserted.
                    if (sec.Count > 0)
                    {
                        UserFormSecurity ufs = sec[0];
                        ufs.HasAccess = hasAccess;
                        ufs.SecurityType = fst;
                        ufs.Form = f.Id;
                        ufs.User = Request["userid"];
                        ufs.AllowInEditor = alloweditor;

                        uss.UpdateUserFormSecurity(ufs);
                    }
                    else
                    {
                        UserFormSecurity ufs = UserFormSecurity.Create();
                        ufs.HasAccess = hasAccess;
                        ufs.SecurityType = fst;
                        ufs.Form = f.Id;
                        ufs.AllowInEditor = alloweditor;
                        ufs.User = Request["userid"];
                        uss.InsertUserFormSecurity(ufs);
                    }
                }
            }
            cs.Dispose();
            uss.Dispose();

            ((umbraco.BasePages.BasePage)Page).speechBubble(umbraco.BasePages.BasePage.speechBubbleIcon.save, "Settings saved", "");
        }
    }
}
