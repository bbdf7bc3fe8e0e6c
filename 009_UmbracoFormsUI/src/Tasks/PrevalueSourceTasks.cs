/*
 * Creates and deletes prevalue sources for a back-office task. Alias holds the new name on Save
 * and the source's GUID on Delete. Save sets ReturnUrl to the prevalue source editor for the
 * stored record.
 */
using System;
using System.Web;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.UI.Tasks
{
    public class PrevalueSourceTasks : umbraco.interfaces.ITaskReturnUrl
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
            // Alias must parse as a GUID, otherwise the constructor throws FormatException.
            Guid id = new Guid(this.Alias);

            PrevalueSourceStorage preValueSourceStorage = new PrevalueSourceStorage();

            Core.FieldPreValueSource preValueSource = preValueSourceStorage.GetPrevalueSource(id);

            // The in-use test is the source's own IsInUse; when it reports true, an
            // ArgumentException is thrown and nothing is deleted.
            if (preValueSource.IsInUse())
            {
                throw new ArgumentException("Can't delete a PrevalueSource currently used by a Form. Please remove all references first!");
            }

            return preValueSourceStorage.DeletePrevalueSource(preValueSource);
        }

        public bool Save()
        {
            Core.FieldPreValueSource preValueSource = Core.FieldPreValueSource.Create();
            preValueSource.Name = this.Alias;
            PrevalueSourceStorage preValueSourceStorage = new PrevalueSourceStorage();
            // The instance returned by InsertPrevalueSource supplies the Id used in ReturnUrl.
            preValueSource = preValueSourceStorage.InsertPrevalueSource(preValueSource);
            this.ReturnUrl = "plugins/umbracoContour/editPrevalueSource.aspx?guid=" + preValueSource.Id.ToString();
            return true;
        }
    }
}
