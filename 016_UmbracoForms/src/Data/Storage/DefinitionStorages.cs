/*
 * Stores data source definitions as files and edits form parts and mappings inside the stored form
 * definitions. The data source methods wrap each file write or delete in a scope whose event
 * dispatcher raises a before and an after event, and complete the scope only after both. The
 * mapping and form part classes load forms through FormStorage, change the form objects in memory,
 * then save each changed form whole with UpdateForm. Every lookup or delete reads all stored forms
 * again, and nothing is cached between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Core;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Data.Storage;

namespace Umbraco.Forms.Data.Storage
{
    /// <summary>Data source definitions as files in "datasources".</summary>
    public class DataSourceStorage : BaseFileSystemStorage<FormDataSource>, IDataSourceStorage, IDisposable
    {
        /// <summary>
        /// The base file storage is given this name as the folder for the files of this type, so
        /// changing it changes where definitions are read and written.
        /// </summary>
        public override string Folder => "datasources";

        /// <summary>
        /// Each write raises a pair of these events through the scope's dispatcher:
        /// Creating/Created on insert, Saving/Saved on update and Deleting/Deleted on delete.
        /// </summary>
        public event EventHandler<FormDataSourceEventArgs> Creating;
        public event EventHandler<FormDataSourceEventArgs> Created;
        public event EventHandler<FormDataSourceEventArgs> Saving;
        public event EventHandler<FormDataSourceEventArgs> Saved;
        public event EventHandler<FormDataSourceEventArgs> Deleting;
        public event EventHandler<FormDataSourceEventArgs> Deleted;

        public IEnumerable<FormDataSource> GetAllDataSources() { return GetAll(); }

        public FormDataSource GetDataSource(Guid id) { return GetFromFile(id); }

        public FormDataSource InsertDataSource(FormDataSource datasource)
        {
            // If SaveToFile throws, scope.Complete is never reached and the scope is disposed
            // without being completed.
            using (var scope = ApplicationContext.Current.ScopeProvider.CreateScope())
            {
                // The id is set before Creating is raised, so handlers and the file key see the
                // final id; an id that is already set is kept.
                if (datasource.Id == Guid.Empty) datasource.Id = Guid.NewGuid();
                scope.Events.Dispatch(Creating, this, new FormDataSourceEventArgs(datasource), "DataSourceCreating");
                SaveToFile(datasource, datasource.Id);
                scope.Events.Dispatch(Created, this, new FormDataSourceEventArgs(datasource), "DataSourceCreated");
                scope.Complete();
            }
            // Returns the same instance, now carrying the id it was stored under.
            return datasource;
        }

        public FormDataSource UpdateDataSource(FormDataSource datasource)
        {
            using (var scope = ApplicationContext.Current.ScopeProvider.CreateScope())
            {
                // There is no existence check: the file for datasource.Id is written whether or
                // not one existed, and only Saving/Saved are raised.
                scope.Events.Dispatch(Saving, this, new FormDataSourceEventArgs(datasource), "DataSourceSaving");
                SaveToFile(datasource, datasource.Id);
                scope.Events.Dispatch(Saved, this, new FormDataSourceEventArgs(datasource), "DataSourceSaved");
                scope.Complete();
            }
            return datasource;
        }

        public bool DeleteDataSource(FormDataSource datasource)
        {
            using (var scope = ApplicationContext.Current.ScopeProvider.CreateScope())
            {
                scope.Events.Dispatch(Deleting, this, new FormDataSourceEventArgs(datasource), "DataSourceDeleting");
                DeleteFile(datasource.Id);
                scope.Events.Dispatch(Deleted, this, new FormDataSourceEventArgs(datasource), "DataSourceDeleted");
                scope.Complete();
            }
            // Always returns true, so the result does not say whether a file was there to delete.
            return true;
        }

        public void Dispose() { }
    }

    /// <summary>A form's data source mappings, kept in the form definition.</summary>
    public class DataSourceFieldMappingsStorage : IDisposable
    {
        /// <summary>
        /// Ties the mapping to the form, appends it without checking for duplicates, so a second
        /// call adds a second copy, and then saves the whole form.
        /// </summary>
        public void InsertMapping(FormDataSourceMapping mapping, FormDataSource dataSource, Form form)
        {
            mapping.FormId = form.Id;
            form.DataSourceMappings.Add(mapping);
            using (var forms = new FormStorage()) forms.UpdateForm(form);
        }

        public void DeleteFormMappings(Form form)
        {
            // Removes every mapping of the form and saves the form.
            form.DataSourceMappings.Clear();
            using (var forms = new FormStorage()) forms.UpdateForm(form);
        }

        public void Dispose() { }
    }

    /// <summary>Form parts looked up in the stored forms; deletes of parts no stored form holds do nothing.</summary>
    public abstract class FormPartStorage : IDisposable
    {
        /// <summary>
        /// Opens a new FormStorage on each call and returns the full list, so every Get method
        /// below loads all forms again.
        /// </summary>
        protected static List<Form> Forms()
        {
            using (var forms = new FormStorage()) return forms.GetAllForms();
        }

        /// <summary>
        /// The delegate both removes the part from the form and returns whether it removed
        /// anything, and only forms for which it returns true are saved. An empty id returns before
        /// any form is loaded.
        /// </summary>
        protected static void Remove(Guid id, Func<Form, bool> remove)
        {
            if (id == Guid.Empty) return;
            using (var storage = new FormStorage())
                foreach (var form in storage.GetAllForms())
                    if (remove(form)) storage.UpdateForm(form);
        }

        public void Dispose() { }
    }

    public class PageStorage : FormPartStorage
    {
        /// <summary>
        /// Returns the first page with this id across all forms in GetAllForms order, or null when
        /// none matches.
        /// </summary>
        public Page GetPage(Guid id) { return Forms().SelectMany(f => f.Pages).FirstOrDefault(p => p.Id == id); }

        public void DeletePage(Page page)
        {
            // A null page is ignored. For example, if the page exists only in form B, the delegate
            // returns false for form A, which is not saved, and true for B, which is saved.
            if (page != null) Remove(page.Id, f => f.Pages.RemoveAll(p => p.Id == page.Id) > 0);
        }
    }

    public class FieldSetStorage : FormPartStorage
    {
        public FieldSet GetFieldSet(Guid id) { return Forms().SelectMany(f => f.Pages).SelectMany(p => p.FieldSets).FirstOrDefault(x => x.Id == id); }

        public void DeleteFieldSet(FieldSet fieldSet)
        {
            // Sum runs RemoveAll on every page, so matches are purged from all pages, not only the
            // first. For example, a fieldset found on two pages gives 1 + 1 = 2 > 0, and the form
            // is saved.
            if (fieldSet != null) Remove(fieldSet.Id, f => f.Pages.Sum(p => p.FieldSets.RemoveAll(x => x.Id == fieldSet.Id)) > 0);
        }
    }

    public class FieldStorage : FormPartStorage
    {
        public Field GetField(Guid id) { return Forms().SelectMany(f => f.AllFields).FirstOrDefault(x => x.Id == id); }

        public void DeleteField(Field field)
        {
            // Each fieldset of each page has matching fields removed, and Sum makes sure every
            // fieldset is visited before the total is compared with zero.
            if (field != null) Remove(field.Id, f => f.Pages.SelectMany(p => p.FieldSets).Sum(fs => fs.Fields.RemoveAll(x => x.Id == field.Id)) > 0);
        }
    }

    public class FieldConditionStorage : FormPartStorage
    {
        /// <summary>The conditions of all stored fields; an empty list when they can't be read.</summary>
        public List<FieldCondition> GetAllFieldConditions()
        {
            // Collects the non-null conditions of every field of every stored form into one list.
            try { return Forms().SelectMany(f => f.AllFields).Where(f => f.Condition != null).Select(f => f.Condition).ToList(); }
            catch (Exception ex)
            {
                // Any exception is logged and turned into an empty list, so callers cannot tell a
                // failure from a store with no conditions.
                LogHelper.Error<FieldConditionStorage>(ex);
                return new List<FieldCondition>();
            }
        }
    }
}
