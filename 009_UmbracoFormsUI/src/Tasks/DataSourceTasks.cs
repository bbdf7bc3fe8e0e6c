/*
 * Creates and deletes form data sources for a back-office task. Save stores a new data source
 * named by Alias and points ReturnUrl at its editor. Delete reads Alias as the data source's GUID
 * and refuses removal while any form still refers to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Umbraco.Forms.UI.Tasks
{
    public class DataSourceTasks : umbraco.interfaces.ITaskReturnUrl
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
            Umbraco.Forms.Data.LogHelper.Debug("deleting source");

            // Alias carries a GUID string here; a value that is not a GUID makes the Guid
            // constructor throw FormatException before any storage is opened.
            Guid dataSourceId = new Guid(this.Alias);

            Data.Storage.DataSourceStorage dataSourceStorage = new Data.Storage.DataSourceStorage();

            Core.FormDataSource dataSource = dataSourceStorage.GetDataSource(dataSourceId);
            //make sure we can't delete a dataSource that is used by a form
            Data.Storage.FormStorage formStorage = new Data.Storage.FormStorage();
            // Forms are matched by comparing the string forms of form.DataSource and the data
            // source Id, across every stored form.
            IEnumerable<Umbraco.Forms.Core.Form> usedInForms = formStorage.GetAllForms().Where(form => form.DataSource.ToString() == dataSource.Id.ToString());
            formStorage.Dispose();
            Umbraco.Forms.Data.LogHelper.Debug("deleting source forms: " + usedInForms.Count().ToString());
            // One or more referencing forms stops the delete with an ArgumentException, so the
            // data source stays in storage.
            if (usedInForms.Count() > 0)
            {
                throw new ArgumentException("Can't delete a DataSource currently used by a Form. Please remove all references first!");
            }

            return dataSourceStorage.DeleteDataSource(dataSource);
        }

        public bool Save()
        {
            Core.FormDataSource dataSource = Core.FormDataSource.Create();
            dataSource.Name = this.Alias;
            Data.Storage.DataSourceStorage dataSourceStorage = new Data.Storage.DataSourceStorage();
            dataSource = dataSourceStorage.InsertDataSource(dataSource);
            // The Id comes from the instance that InsertDataSource returns, so the link points at
            // the stored record.
            this.ReturnUrl = "plugins/umbracoContour/editDataSource.aspx?guid=" + dataSource.Id.ToString();
            return true;
        }
    }
}
