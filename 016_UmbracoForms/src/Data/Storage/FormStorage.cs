/*
 * Keeps forms as JSON files under the "forms" folder through FormsFileSystem, and keeps the full
 * list in the runtime cache under "Forms.FormStorage.All" for ten minutes, filled by GetAll from
 * the base storage when the entry is missing. Lookups by id or name search that cached list and
 * return Clone results. GetForms and GetDirectories read the folder directly and do not use the
 * cache. Insert, update and delete each run inside a scope in the same order: dispatch the "-ing"
 * event, write or remove the file and related data, clear the cache entry, dispatch the "-ed"
 * event, then complete the scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Cache;
using Umbraco.Forms.Core.Data;
using Newtonsoft.Json;
using Umbraco.Core;
using System.Data;
using Umbraco.Core.Scoping;
using Umbraco.Core.Events;
using System.Web;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Data.CloneHelper;
using Umbraco.Core.Strings;
using Umbraco.Web;
using Umbraco.Forms.Core.Data.Storage;
using Umbraco.Forms.Core.Models;

namespace Umbraco.Forms.Data.Storage
{
    public class FormStorage : BaseFileSystemStorage<Form>, IDisposable
    {
        /// <summary>
        /// Used to look up which form a record belongs to and to delete a form's records.
        /// </summary>
        private readonly DatabaseContext _databaseContext;

        /// <summary>
        /// Root folder for every path built here; a subfolder passed by a caller is appended after
        /// a "/".
        /// </summary>
        public override string Folder { get { return "forms"; } }

        /// <summary>
        /// Takes the database context from the application singleton, so the application must be
        /// started before construction.
        /// </summary>
        public FormStorage()
        {
            _databaseContext = ApplicationContext.Current.DatabaseContext;
        }

        /// <summary>
        /// The path argument is ignored; only the database context is kept.
        /// </summary>
        [Obsolete("This is no longer used and will be removed in future versions")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public FormStorage(string path, DatabaseContext dbContext)
        {
            _databaseContext = dbContext;
        }

        public IEnumerable<FormDirectory> GetDirectories(string directory = "")
        {
            // An empty or whitespace argument lists the root itself; "a" lists "forms/a".
            var fullPath = directory.IsNullOrWhiteSpace() ? Folder : Folder + "/" + directory;
            return FormsFileSystem.Instance.GetDirectories(fullPath).Select(x =>
            {
                // The name is the last path segment, e.g. "forms/a/b" gives "b", while Path keeps
                // the full value returned by the file system.
                return new FormDirectory { Name = System.IO.Path.GetFileName(x), Path = x };
            }).ToList();
        }

        /// <summary>
        /// Reads the files of one folder on each call, bypassing the cache, so the result reflects
        /// the disk at that moment.
        /// </summary>
        public IEnumerable<Form> GetForms(string folder = "")
        {
            var forms = new List<Form>();
            folder = folder.IsNullOrWhiteSpace() ? Folder : Folder + "/" + folder;
            var files = FormsFileSystem.Instance.GetFiles(folder, "*.json").ToList();
            foreach (var file in files)
            {
                // The lock is taken per file, so reads do not interleave with other code that
                // holds FileLock, but the listing as a whole is not atomic.
                lock (FileLock)
                {
                    using (var reader = new StreamReader(FormsFileSystem.Instance.OpenFile(file)))
                    {
                        var json = reader.ReadToEnd();
                        // A file holding invalid JSON makes the deserializer throw, which ends the
                        // whole listing.
                        forms.Add(JsonConvert.DeserializeObject<Form>(json));
                    }
                }
            }
            return forms;
        }

        /// <summary>
        /// Gets a list of all forms, using umbraco cache
        /// </summary>
        /// <returns></returns>
        public List<Form> GetAllForms()
        {
            // Same key as the other cached lookups and the one every write clears, so a later call
            // after an insert, update or delete refills the list from disk.
            var cached = ApplicationContext.Current.ApplicationCache.RuntimeCache.GetCacheItem<IEnumerable<Form>>("Forms.FormStorage.All", GetAll, TimeSpan.FromMinutes(10));
            return cached.Clone().ToList();
        }

        /// <summary>Forms archived or not (the callers' form of GetAllForms).</summary>
        public List<Form> GetAllForms(bool archived)
        {
            // Filters the cached list by its Archived flag.
            return GetAllForms().FindAll(f => f.Archived == archived);
        }

        /// <summary>
        /// Gets a from based on the Record Id
        /// </summary>
        /// <param name="recordId"></param>
        /// <returns></returns>
        public Form GetFormFromRecordId(Guid recordId)
        {
            var sql = new Umbraco.Core.Persistence.Sql();
            // Reads the Form column of the record row with the given id, then loads that form,
            // which throws if no such form is cached.
            sql.Select("Form AS FormId").From<Record>().Where<Record>(x => x.Id == recordId);
            Guid formID = _databaseContext.Database.ExecuteScalar<Guid>(sql);
            return GetForm(formID);
        }

        public Form GetForm(Guid id)
        {
            //can disable caching through config, during development
            if (Umbraco.Forms.Core.Configuration.GetSetting("DisableFormCaching") == true.ToString())
            {
                return GetFromFile(id);
            }

            var form = GetFormFromCache(id);
            if (form != null)
                return form;

            //should not happen, but is a possibility because of old code
            throw new NullReferenceException(string.Format("Unable to get Form with ID: '{0}' off disk or from the cache. Check the file exists on disk", id));
        }

        /// <summary>
        /// Names match ignoring case, and forms without a name are skipped; SingleOrDefault throws
        /// if two forms share a name under that comparison.
        /// </summary>
        public Form GetFormFromCache(string name)
        {
            var forms = ApplicationContext.Current.ApplicationCache.RuntimeCache.GetCacheItem<IEnumerable<Form>>("Forms.FormStorage.All", GetAll, TimeSpan.FromMinutes(10));
            var cachedForm = forms.SingleOrDefault(x => x.Name != null && x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            if (cachedForm != null)
            {
                return cachedForm.Clone();
            }
            return null;
        }

        /// <summary>
        /// SingleOrDefault throws if two cached forms share the id.
        /// </summary>
        public Form GetFormFromCache(Guid id)
        {
            var forms = ApplicationContext.Current.ApplicationCache.RuntimeCache.GetCacheItem<IEnumerable<Form>>("Forms.FormStorage.All", GetAll, TimeSpan.FromMinutes(10));
            var cachedForm = forms.SingleOrDefault(x => x.Id == id);
            if (cachedForm != null)
            {
                return cachedForm.Clone();
            }
            return null;
        }

        public Form GetForm(string name)
        {
            var form = GetFormFromCache(name);
            if (form != null)
                return form;

            //should not happen, but is a possibility because of old code
            throw new NullReferenceException(string.Format("Unable to get Form with name: '{0}' off disk or from the cache. Check the file exists on disk", name));
        }

        /// <summary>
        /// Starts from a form that has only its name set.
        /// </summary>
        public Form InsertForm(string name, string directory = "")
        {
            return InsertForm(new Form { Name = name }, directory);
        }

        /// <summary>The callers' two-argument form (009 InsertForm(f, false)).</summary>
        public Form InsertForm(Form form, bool ignoreFieldCondtionRules)
        {
            return InsertForm(form, "", ignoreFieldCondtionRules);
        }

        public Form InsertForm(Form form, string directory = "", bool ignoreFieldCondtionRules = false)
        {
            using (var scope = ApplicationContext.Current.ScopeProvider.CreateScope())
            {
                // The Creating event sees the form before its id, aliases and creation time are
                // set.
                scope.Events.Dispatch(Creating, this, new FormEventArgs(form), "FormCreating");
                if (form.Id == Guid.Empty)
                {
                    form.Id = Guid.NewGuid();
                }
                // Runs before SaveToFile because the file is named from form.Id, which FreshIds
                // may replace.
                FreshIds(form);

                SetFieldAlias(form);

                // Local server time, not UTC.
                form.Created = DateTime.Now;

                SaveToFile(form, form.Id, directory);

                //get the person who created it
                var user = Umbraco.Web.UmbracoContext.Current != null && Umbraco.Web.UmbracoContext.Current.Security != null ? Umbraco.Web.UmbracoContext.Current.Security.CurrentUser : null;

                using (var storage = new UserFormSecurityStorage())
                {
                    var security = new UserFormSecurity
                    {
                        Form = form.Id,
                        HasAccess = true, //creator should have access
                        User = user != null ? user.Id.ToString() : "0",
                        FormName = form.Name,
                        SecurityType = FormSecurityType.Full, //creator has full access
                        AllowInEditor = true
                    };

                    storage.InsertUserFormSecurity(security);
                }

                // Cleared after the file and the access record are written, so the next read
                // includes the new form.
                ApplicationContext.Current.ApplicationCache.RuntimeCache.ClearCacheItem("Forms.FormStorage.All");
                scope.Events.Dispatch(Created, this, new FormEventArgs(form), "FormCreated");
                // Reached only when every step succeeded; an exception disposes the scope without
                // completing it.
                scope.Complete();
            }

            return form;
        }

        /// <summary>Ids that a stored form already uses (a form made from a template or a copy of one) are replaced,
        /// the condition rules following their fields: the parts are looked up by id across all forms.</summary>
        private void FreshIds(Form form)
        {
            var all = GetAllForms();
            if (all.Any(f => f.Id == form.Id)) form.Id = Guid.NewGuid();
            var used = new HashSet<Guid>(all.SelectMany(f => f.Pages.Select(p => p.Id)
                .Concat(f.Pages.SelectMany(p => p.FieldSets).Select(fs => fs.Id)).Concat(f.AllFields.Select(x => x.Id))));
            // Guid.Empty is removed so unset ids are not replaced here.
            used.Remove(Guid.Empty);
            var map = new Dictionary<Guid, Guid>();
            foreach (var page in form.Pages)
            {
                if (used.Contains(page.Id)) page.Id = Guid.NewGuid();
                foreach (var fieldset in page.FieldSets)
                {
                    if (used.Contains(fieldset.Id)) fieldset.Id = Guid.NewGuid();
                    foreach (var field in fieldset.Fields)
                        if (used.Contains(field.Id)) field.Id = map[field.Id] = Guid.NewGuid();
                }
            }
            Guid to;
            // A second pass, because a condition may refer to a field on a later page that the
            // first pass had not reached yet.
            foreach (var field in form.AllFields.Where(f => f.Condition != null))
            {
                if (map.TryGetValue(field.Condition.Field, out to)) field.Condition.Field = to;
                foreach (var rule in field.Condition.Rules) if (map.TryGetValue(rule.Field, out to)) rule.Field = to;
            }
        }

        /// <summary>
        /// Deletes the form's records, then its workflows, then its file; returns true whenever no
        /// step throws.
        /// </summary>
        public bool DeleteForm(Form form)
        {
            using (var scope = ApplicationContext.Current.ScopeProvider.CreateScope())
            {
                scope.Events.Dispatch(Deleting, this, new FormEventArgs(form), "FormDeleting");
                using (var storage = new RecordStorage(_databaseContext))
                {
                    storage.DeleteFormRecords(form);
                }

                if (form.WorkflowIds.Any())
                {
                    using (var storage = new WorkflowStorage())
                    {
                        // Iterates over a copy of the id list, so the loop is unaffected if the
                        // list changes during deletion; ids with no matching workflow are skipped.
                        foreach (var workflowId in form.WorkflowIds.ToList())
                        {
                            var workflow = storage.GetAllWorkFlows().SingleOrDefault(x => x.Id == workflowId);
                            if (workflow != null)
                            {
                                storage.DeleteWorkflow(form, workflow);
                            }
                        }
                    }
                }

                DeleteFile(form.Id);

                ApplicationContext.Current.ApplicationCache.RuntimeCache.ClearCacheItem("Forms.FormStorage.All");
                scope.Events.Dispatch(Deleted, this, new FormEventArgs(form), "FormDeleted");
                scope.Complete();
            }

            return true;
        }

        public Form UpdateForm(Form form, string directory = "")
        {
            using (var scope = ApplicationContext.Current.ScopeProvider.CreateScope())
            {
                scope.Events.Dispatch(Saving, this, new FormEventArgs(form), "FormSaving");
                // An empty or null message is given the default before saving.
                if (string.IsNullOrEmpty(form.MessageOnSubmit))
                    form.MessageOnSubmit = "Thank you";

                //always set field aliases - this is so if you're using a predevalue source it will remain the same even if the datasource id changes
                SetFieldAlias(form);

                // A value added again under its id (the designer adds every posted one) replaces the earlier one, in the later place.
                foreach (var field in form.AllFields)
                    field.PreValues = field.PreValues.Where((v, i) => string.IsNullOrEmpty(Convert.ToString(v.Id))
                        || !field.PreValues.Skip(i + 1).Any(later => Convert.ToString(later.Id) == Convert.ToString(v.Id))).ToList();

                string correctPath;

                // An existing form is written back to the path where its file was found, so it
                // stays in its folder whatever directory is passed; only a form not found on disk
                // uses the directory argument.
                TryFind(form.Id.ToString(), out correctPath);
                if (!string.IsNullOrEmpty(correctPath)) // TryFind gives string.Empty on a miss
                {
                    SaveToSpecificPath(form, form.Id.ToString(), correctPath);
                }
                else
                {
                    SaveToFile(form, form.Id, directory);
                }

                ApplicationContext.Current.ApplicationCache.RuntimeCache.ClearCacheItem("Forms.FormStorage.All");
                scope.Events.Dispatch(Saved, this, new FormEventArgs(form), "FormSaved");
                scope.Complete();
            }
            return form;
        }

        /// <summary>
        /// Only fields with an empty alias get one, the camel-cased caption; an alias already set
        /// is never changed, so its value survives caption edits.
        /// </summary>
        private void SetFieldAlias(Form form)
        {
            foreach (var field in form.AllFields)
            {
                if (string.IsNullOrEmpty(field.Alias))
                {
                    field.Alias = field.Caption.ToCleanString(CleanStringType.CamelCase);
                    // A 300-character result keeps its first 255 characters.
                    if (field.Alias.Length > 255) {
                        field.Alias = field.Alias.Substring(0, 255);
                    }
                }
            }
        }

        /// <summary>
        /// Static, so handlers attached once apply to every FormStorage instance; they are raised
        /// through the scope's event dispatcher under names such as "FormCreating".
        /// </summary>
        public static event EventHandler<FormEventArgs> Creating;
        public static event EventHandler<FormEventArgs> Created;
        public static event EventHandler<FormEventArgs> Saving;
        public static event EventHandler<FormEventArgs> Saved;
        public static event EventHandler<FormEventArgs> Deleting;
        public static event EventHandler<FormEventArgs> Deleted;

        #region IDisposable Support

        /// <summary>
        /// Holds nothing to release; it lets instances be used in using blocks.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion
    }
}
