/*
 * Creates and deletes forms for a back-office task. Save builds a form from a configured template
 * or as a blank one-page form, stores it under the name in Alias, and gives a non-admin creator
 * edit rights. It then sets ReturnUrl to the form editor. Delete treats Alias as the form's GUID
 * and returns the storage result.
 */
using System;
using System.Web;

namespace Umbraco.Forms.UI.Tasks
{
    public class FormTasks : umbraco.interfaces.ITaskReturnUrl
    {
        private string returnUrl;
        private string alias;
        private int parentID;
        private int typeID;
        private int userId;

        public string ReturnUrl
        {
            get { return returnUrl; }
            set { returnUrl = value; }
        }

        public string Alias
        {
            get { return alias; }
            set { alias = value; }
        }

        public int ParentID
        {
            get { return parentID; }
            set { parentID = value; }
        }

        public int TypeID
        {
            get { return typeID; }
            set { typeID = value; }
        }

        public int UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        public bool Delete()
        {
            // An Alias that is not a GUID throws FormatException here.
            Guid formId = new Guid(this.Alias);

            Data.Storage.FormStorage formStorage = new Data.Storage.FormStorage();

            Core.Form form = formStorage.GetForm(formId);

            return formStorage.DeleteForm(form);
        }

        public bool Save()
        {
            Umbraco.Forms.Core.Form form = null;

            // A ParentID greater than 0 selects a template, offset by one: ParentID 1 loads
            // template 0 and ParentID 3 loads template 2. The template gets a new Id, so it is
            // stored as a new form.
            if (ParentID > 0)
            {
                form = Config.GetFormTemplate(ParentID - 1);
                form.Id = Guid.NewGuid();
            }
            else
            {
                // A zero or negative ParentID builds a blank form: one page holding one empty
                // fieldset, both with placeholder captions.
                form = Umbraco.Forms.Core.Form.Create();
                Core.Page page = Core.Page.CreatePage();
                page.Caption = "Page Title";
                Core.FieldSet fieldSet = Core.FieldSet.Create();
                fieldSet.Caption = "Fieldset legend";

                page.FieldSets.Add(fieldSet);
                form.Pages.Add(page);
            }

            form.Name = this.Alias;
            Data.Storage.FormStorage formStorage = new Data.Storage.FormStorage();
            form = formStorage.InsertForm(form, false);
            // A form made from a template is written a second time through UpdateForm after the
            // insert.
            if (ParentID > 0)
            {
                //save again!
                formStorage.UpdateForm(form);
            }
            formStorage.Dispose();

            //add the current as having access
            umbraco.BusinessLogic.User currentUser = umbraco.BusinessLogic.User.GetCurrent();
            // Admins and a null current user get no record. For any other user with a nonzero Id,
            // the per-form checks in Security return false when no record exists, so without this
            // record the creator could not reach the new form.
            if (currentUser != null && currentUser.IsAdmin() == false)
            {

                Umbraco.Forms.Core.UserFormSecurity userFormSecurity = new Core.UserFormSecurity();
                userFormSecurity.Form = form.Id;
                userFormSecurity.User = currentUser.Id.ToString();
                userFormSecurity.HasAccess = true;
                userFormSecurity.AllowInEditor = true;
                // A single record with HasAccess, AllowInEditor and Edit passes every per-form
                // check in Security, including export.
                userFormSecurity.SecurityType = Core.Enums.FormSecurityType.Edit;

                Data.Storage.UserFormSecurityStorage userFormSecurityStorage = new Data.Storage.UserFormSecurityStorage();
                userFormSecurityStorage.InsertUserFormSecurity(userFormSecurity);
                userFormSecurityStorage.Dispose();
            }

            this.ReturnUrl = "plugins/umbracoContour/editForm.aspx?guid=" + form.Id.ToString();
            return true;
        }
    }
}
