/*
 * Defines the base classes for pluggable providers: workflows, prevalue sources, form data
 * sources, recordset actions, and database and cache-clearing providers. The types that have
 * settings list their [Setting] properties through ProviderSettings.Of. Their LoadSettings fills
 * those properties through ProviderSettings.Load from the stored key/value texts of a workflow,
 * prevalue source, data source or dictionary. Callers load settings first and then execute, as
 * WorkflowService and RecordService.Submit do.
 */
using System;
using System.Collections.Generic;
using Umbraco.Forms.Core.Attributes;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.Core
{
    public abstract class WorkflowType : ProviderBase, IWorkflowType
    {
        /// <summary>The workflow whose settings were loaded last.</summary>
        public Workflow Workflow { get; private set; }

        /// <summary>
        /// The method is virtual, so a provider can offer a different list than its reflected
        /// [Setting] properties.
        /// </summary>
        public virtual Dictionary<string, Setting> Settings() { return ProviderSettings.Of(this); }

        public void LoadSettings(Workflow workflow)
        {
            // The workflow is kept before its settings are applied, so Execute can read both;
            // calling LoadSettings again replaces it.
            Workflow = workflow;
            ProviderSettings.Load(this, workflow.Settings);
        }

        public abstract List<Exception> ValidateSettings();

        /// <summary>
        /// Returning Failed makes WorkflowService log the failure, and exceptions thrown here are
        /// logged there as well.
        /// </summary>
        public abstract WorkflowExecutionStatus Execute(Record record, RecordEventArgs e);
    }

    public abstract class FieldPreValueSourceType : ProviderBase
    {
        public virtual Dictionary<string, Setting> Settings() { return ProviderSettings.Of(this); }

        public void LoadSettings(IFieldPreValueSource preValueSource) { ProviderSettings.Load(this, preValueSource.Settings); }

        public abstract List<Exception> ValidateSettings();

        /// <summary>The values offered for the field (field may be null).</summary>
        public abstract List<PreValue> GetPreValues(Field field);
    }

    public interface IFieldPreValueCrudSupport
    {
        void DeleteValue(PreValue value);
    }

    public abstract class FormDataSourceType : ProviderBase, IDisposable
    {
        public virtual Dictionary<string, Setting> Settings() { return ProviderSettings.Of(this); }

        public void LoadSettings(FormDataSource dataSource) { ProviderSettings.Load(this, dataSource.Settings); }

        public abstract Dictionary<object, FormDataSourceField> GetAvailableFields();

        public abstract List<Exception> ValidateSettings();

        /// <summary>
        /// Returns an empty list unless a subclass overrides it.
        /// </summary>
        public virtual List<Record> GetRecords(Form form, int page, int maxItems, object sortByField, Umbraco.Forms.Data.Storage.Sorting order) { return new List<Record>(); }

        /// <summary>
        /// By default nothing is stored and the record comes back unchanged; RecordService.Submit
        /// does not use the result.
        /// </summary>
        public virtual Record InsertRecord(Record record) { return record; }

        /// <summary>
        /// By default every available field counts as mapped.
        /// </summary>
        public virtual Dictionary<object, FormDataSourceField> GetMappedFields() { return GetAvailableFields(); }

        /// <summary>
        /// Without an override, the source gives no field any prevalues.
        /// </summary>
        public virtual Dictionary<object, string> GetPrevalues(Field field, Form form) { return new Dictionary<object, string>(); }

        public virtual void Dispose() { }
    }

    public abstract class RecordsetActionType : ProviderBase, IRecordsetActionType
    {
        public abstract RecordActionStatus Execute(List<Record> records, Form form);
        public virtual string Icon { get; set; }
        public virtual string JsAction { get; set; }
        public virtual bool NeedsConfirm { get; set; }
        /// <summary>
        /// Defaults to empty text rather than null.
        /// </summary>
        public virtual string ConfirmMessage { get; set; } = "";

        public void LoadSettings(Dictionary<string, string> settings) { ProviderSettings.Load(this, settings); }
        /// <summary>
        /// True as soon as one property carries [Setting]; each call reflects over the type again.
        /// </summary>
        public virtual bool HasSettings() { return Settings().Count > 0; }
        public virtual Dictionary<string, Setting> Settings() { return ProviderSettings.Of(this); }
    }

    /// <summary>Only ProviderManager names these (J22).</summary>
    public abstract class DatabaseProviderType : ProviderBase, IDatabaseProviderType
    {
        public abstract Umbraco.Forms.Data.PetaPoco.Database Database { get; }
        public abstract DatabaseEngine DatabaseEngine { get; }
        public abstract string ConnectionString { get; }
    }

    public abstract class CacheClearerProviderType : ProviderBase, Interfaces.ICacheClearerProviderType
    {
        public abstract void ClearCacheItem(object key);
    }
}

namespace Umbraco.Forms.Core.Interfaces
{
    using System;
    using System.Collections.Generic;

    public interface ICacheDispatcher
    {
        void Refresh(Guid factoryGuid, Guid id);
    }

    public interface ITypeFinder
    {
        IEnumerable<Type> FindClassesOfType<T>();
    }
}
