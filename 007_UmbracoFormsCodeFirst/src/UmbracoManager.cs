/*
 * Mirrors form classes found in loaded code into the Umbraco Forms store and runs them when
 * records arrive. SynchronizeIfNotSynchronized does this once under a lock. It handles prevalue
 * sources first, because BuildPages looks sources up by name, then passes each [Form] class to
 * SynchronizeForm. SynchronizeForm builds pages, fieldsets and fields from the class's [Field]
 * properties, stores the form and then stores its workflows. The stored form id of each class goes
 * into FormTypes. CallBack, run by the record event handlers attached afterwards, reads FormTypes
 * to find the class, fills a new instance from the record and calls Submit or Approve.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Services;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.CodeFirst
{
    /// <summary>
    /// Keeps the forms defined in code (classes deriving FormBase marked with [Form]) in the form
    /// store, with their workflows and the prevalue sources marked with [PrevalueSource], and calls
    /// the form classes back when their records are submitted or approved.
    /// </summary>
    public static class UmbracoManager
    {
        /// <summary>
        /// Guards the one-time synchronization. _synchronized is volatile so that the unlocked
        /// check at the top sees a value set by another thread.
        /// </summary>
        private static readonly object SyncLock = new object();
        private static volatile bool _synchronized;

        // Form id -> the class that defines it.
        private static readonly Dictionary<Guid, Type> FormTypes = new Dictionary<Guid, Type>();

        /// <summary>
        /// Synchronizes once per application domain; later calls return at once.
        /// </summary>
        public static void SynchronizeIfNotSynchronized()
        {
            // This is the fast path without the lock. The second check inside the lock stops a
            // thread that was waiting there from synchronizing again.
            if (_synchronized)
                return;

            lock (SyncLock)
            {
                if (_synchronized)
                    return;

                // Faulty sources or classes are logged and skipped, so requests are not held up.
                try
                {
                    SynchronizePrevalueSources();
                }
                catch (Exception ex)
                {
                    LogHelper.Error<FormBase>("The code-first prevalue sources could not be synchronized.", ex);
                }

                // Only classes with [Form] are stored. A FormBase subclass without the attribute
                // is ignored, and its records never reach CallBack.
                foreach (var type in TypeFinder.FindClassesOfType<FormBase>())
                {
                    var attribute = (FormAttribute)Attribute.GetCustomAttribute(type, typeof(FormAttribute));
                    if (attribute == null)
                        continue;

                    try
                    {
                        // The key is the id of the stored form. If two classes resolve to the same
                        // form, the later one in the scan owns its callbacks. A class whose
                        // synchronization throws gets no entry.
                        FormTypes[SynchronizeForm(type, attribute).Id] = type;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error<FormBase>("The code-first form " + type.FullName + " could not be synchronized.", ex);
                    }
                }

                // Handlers are attached only after FormTypes is filled. They are attached once,
                // because the flag is set after them under the lock.
                RecordService.RecordSubmitted += (sender, e) => CallBack(e, form => form.Submit());
                RecordService.RecordApproved += (sender, e) => CallBack(e, form => form.Approve());

                // The flag is set last, so other threads keep waiting on the lock until the forms
                // and handlers are in place.
                _synchronized = true;
            }
        }

        /// <summary>
        /// A prevalue source type marked with [PrevalueSource] gets a stored source of that name when
        /// none exists.
        /// </summary>
        private static void SynchronizePrevalueSources()
        {
            using (var storage = new PrevalueSourceStorage())
            {
                // The list is read once, before the loop. Sources inserted in the loop are not
                // added to it, so two types with the same attribute name are both inserted.
                var stored = storage.GetAllPrevalueSources().ToList();

                foreach (var type in TypeFinder.FindClassesOfType<FieldPreValueSourceType>())
                {
                    var attribute = (PrevalueSourceAttribute)Attribute.GetCustomAttribute(type, typeof(PrevalueSourceAttribute));
                    // Matching is by name only. An existing source is never changed, even if its
                    // type differs.
                    if (attribute == null || stored.Any(s => s.Name == attribute.Name))
                        continue;

                    var source = FieldPreValueSource.Create();
                    source.Name = attribute.Name;
                    // The type is instantiated only to read its Id, so it needs a public
                    // parameterless constructor.
                    source.FieldPreValueSourceTypeId = ((FieldPreValueSourceType)Activator.CreateInstance(type)).Id;
                    storage.InsertPrevalueSource(source);
                }
            }
        }

        /// <summary>
        /// Creates or updates the stored form of the class: the form with the attribute's Id, else
        /// the stored form of that name, else a new one.
        /// </summary>
        private static Form SynchronizeForm(Type type, FormAttribute attribute)
        {
            using (var storage = new FormStorage())
            {
                Guid id;
                // If attribute.Id parses as a Guid, the form is looked up by id among all stored
                // forms. Otherwise it is looked up by name through the cache.
                var existing = Guid.TryParse(attribute.Id, out id)
                    ? storage.GetAllForms().FirstOrDefault(f => f.Id == id)
                    : storage.GetFormFromCache(attribute.Name);

                var form = existing ?? Form.Create();
                // A new form takes the attribute's Guid, so it is stored under that same id
                // wherever it is created. If Id did not parse, TryParse left id empty and the
                // generated id stays.
                if (existing == null && id != Guid.Empty)
                    form.Id = id;

                form.Name = attribute.Name;
                form.ManualApproval = attribute.ManualApproval;
                form.DisableDefaultStylesheet = attribute.DisableDefaultStylesheet;
                form.FieldIndicationType = attribute.FieldIndicationType;
                form.Indicator = attribute.Indicator;
                form.RequiredErrorMessage = attribute.RequiredErrorMessage;
                form.InvalidErrorMessage = attribute.InvalidErrorMessage;
                form.ShowValidationSummary = attribute.ShowValidationSummary;
                form.HideFieldValidation = attribute.HideFieldValidationLabels;
                form.MessageOnSubmit = attribute.MessageOnSubmit;
                int page;
                // A SendToPage that is not an integer, including null, gives 0, while "1050" gives
                // 1050.
                form.GoToPageOnSubmit = int.TryParse(attribute.SendToPage, out page) ? page : 0;
                form.XPathOnSubmit = attribute.XPathOnSubmit;
                form.StoreRecordsLocally = attribute.StoreRecordsLocally;

                // Pages are built before storing, so Insert or Update saves them with the form.
                BuildPages(type, form);

                form = existing == null ? storage.InsertForm(form, false) : storage.UpdateForm(form);
                // Workflows are synchronized after the form is stored, because they are attached
                // to the stored form and its Id.
                SynchronizeWorkflows(type, form);
                return form;
            }
        }

        /// <summary>
        /// The [Field] properties of the class in declaration order, with their attributes.
        /// </summary>
        private static List<KeyValuePair<PropertyInfo, FieldAttribute>> FieldProperties(Type type)
        {
            // Reflection does not promise any property order, so ordering by MetadataToken follows
            // declaration order. Properties without [Field] are dropped.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => new KeyValuePair<PropertyInfo, FieldAttribute>(p, (FieldAttribute)Attribute.GetCustomAttribute(p, typeof(FieldAttribute))))
                .Where(x => x.Value != null)
                .OrderBy(x => x.Key.MetadataToken)
                .ToList();
        }

        private static string Caption(KeyValuePair<PropertyInfo, FieldAttribute> property)
        {
            // An empty or null caption falls back to the property name, so a property Email with
            // no caption gets "Email". CallBack matches record fields by this same caption.
            return string.IsNullOrEmpty(property.Value.Caption) ? property.Key.Name : property.Value.Caption;
        }

        /// <summary>
        /// Pages and fieldsets from the distinct Page/Fieldset values, one field per property. Parts
        /// already stored keep their ids (matched by caption).
        /// </summary>
        private static void BuildPages(Type type, Form form)
        {
            // The old pages, fieldsets and fields are captured before form.Pages is replaced,
            // because they are the only source of the stored ids.
            var oldPages = form.Pages;
            var oldFieldSets = oldPages.SelectMany(p => p.FieldSets).ToList();
            var oldFields = form.AllFields;
            var fields = new Dictionary<string, Field>();
            List<FieldPreValueSource> sources;
            using (var storage = new PrevalueSourceStorage())
                sources = storage.GetAllPrevalueSources().ToList();

            form.Pages = new List<Page>();
            var properties = FieldProperties(type);

            foreach (var property in properties)
            {
                var attribute = property.Value;

                var pageCaption = Convert.ToString(attribute.Page);
                // Pages are created in the order their caption first appears, with SortOrder 0, 1
                // and so on. For example, properties on pages "A", "B", "A" give A (0) and B (1),
                // and the third field joins A.
                var page = form.Pages.FirstOrDefault(p => p.Caption == pageCaption);
                if (page == null)
                {
                    page = Page.CreatePage();
                    // A page reuses the id of a stored page with the same caption; otherwise it
                    // keeps its new id.
                    page.Id = oldPages.Where(p => p.Caption == pageCaption).Select(p => p.Id).DefaultIfEmpty(page.Id).First();
                    page.Caption = pageCaption;
                    page.SortOrder = form.Pages.Count;
                    form.Pages.Add(page);
                }

                var fieldsetCaption = Convert.ToString(attribute.Fieldset);
                var fieldset = page.FieldSets.FirstOrDefault(f => f.Caption == fieldsetCaption);
                if (fieldset == null)
                {
                    fieldset = FieldSet.Create();
                    // The old fieldset is looked up by caption across all old pages, not only on
                    // the page with the same caption.
                    fieldset.Id = oldFieldSets.Where(f => f.Caption == fieldsetCaption).Select(f => f.Id).DefaultIfEmpty(fieldset.Id).First();
                    fieldset.Caption = fieldsetCaption;
                    fieldset.SortOrder = page.FieldSets.Count;
                    page.FieldSets.Add(fieldset);
                }

                var field = Field.Create();
                field.Caption = Caption(property);
                // A stored field with the same caption lends its id and alias, so changing a
                // caption yields a new field.
                var old = oldFields.FirstOrDefault(f => f.Caption == field.Caption);
                if (old != null)
                {
                    field.Id = old.Id;
                    field.Alias = old.Alias;
                }
                // The field type is instantiated only for its Id, so attribute.Type needs a
                // parameterless constructor.
                field.FieldTypeId = ((FieldType)Activator.CreateInstance(attribute.Type)).Id;
                field.Mandatory = attribute.Mandatory;
                field.RegEx = attribute.Regex;
                field.ToolTip = attribute.Tooltip;
                field.RequiredErrorMessage = attribute.RequiredErrorMessage;
                field.InvalidErrorMessage = attribute.InvalidErrorMessage;
                field.SortOrder = fieldset.Fields.Count;

                if (!string.IsNullOrEmpty(attribute.DefaultValue))
                    field.Settings.Add(new Setting<string, string> { Key = "DefaultValue", Value = attribute.DefaultValue });
                // Additional settings come as key, value pairs.
                var settings = attribute.AdditionalSettings ?? new string[0];
                // Items are read two at a time, and an odd last item has no value and is skipped.
                // For example, {"a","1","b"} adds only a=1.
                for (var i = 0; i + 1 < settings.Length; i += 2)
                    field.Settings.Add(new Setting<string, string> { Key = settings[i], Value = settings[i + 1] });

                // Inline prevalues win over a named PrevalueSource when both are set.
                if (attribute.Prevalues != null && attribute.Prevalues.Length > 0)
                {
                    // Values kept on the field itself: the default ("no source") source.
                    field.PreValueSourceId = FieldPreValueSource.DefaultSourceId;
                    // Prevalue ids and sort orders count from 1, so {"Red","Blue"} gives ids "1"
                    // and "2".
                    for (var i = 0; i < attribute.Prevalues.Length; i++)
                        field.PreValues.Add(new PreValue { Id = (i + 1).ToString(), Value = attribute.Prevalues[i], SortOrder = i + 1 });
                }
                else if (!string.IsNullOrEmpty(attribute.PrevalueSource))
                {
                    // This uses the sources read at the start of this method, so a source inserted
                    // earlier in this run by SynchronizePrevalueSources is found.
                    var source = sources.FirstOrDefault(s => s.Name == attribute.PrevalueSource);
                    // A missing source is only logged, and the field is stored without a source.
                    if (source != null)
                        field.PreValueSourceId = source.Id;
                    else
                        LogHelper.Error<FormBase>("Prevalue source '" + attribute.PrevalueSource + "' of field '" + field.Caption + "' (" + type.FullName + ") is not stored.", null);
                }

                fieldset.Fields.Add(field);
                // Fields are keyed by property name for the condition pass below, which can then
                // reach fields declared after the one it controls.
                fields[property.Key.Name] = field;
            }

            // Conditions last: a rule names another field by its caption or property name.
            foreach (var property in properties.Where(p => p.Value.EnableCondition))
            {
                // Each enabled condition replaces any previous one, and it refers to its field by
                // the id set above, which may have been reused from the stored field.
                var field = fields[property.Key.Name];
                field.Condition = new FieldCondition
                {
                    Field = field.Id,
                    Enabled = true,
                    ActionType = property.Value.ConditionActionType,
                    LogicType = property.Value.ConditionLogicType
                };

                foreach (FieldConditionRuleAttribute rule in Attribute.GetCustomAttributes(property.Key, typeof(FieldConditionRuleAttribute)))
                {
                    Field target;
                    // The property name is tried before the caption, so a property name wins if it
                    // equals another field's caption.
                    if (!fields.TryGetValue(rule.Field, out target))
                        target = fields.Values.FirstOrDefault(f => f.Caption == rule.Field);
                    if (target == null)
                    {
                        LogHelper.Error<FormBase>("Condition rule of field '" + field.Caption + "' (" + type.FullName + ") names no field: '" + rule.Field + "'.", null);
                        continue;
                    }

                    // Rule ids are new Guids on every synchronization.
                    field.Condition.Rules.Add(new FieldConditionRule { Id = Guid.NewGuid(), Field = target.Id, Operator = rule.RuleOperator, Value = rule.Value });
                }
            }
        }

        /// <summary>
        /// One stored workflow per item of the class's Workflows (name, state and active flag from
        /// its [Workflow]); stored workflows of code types the class no longer lists are deleted.
        /// </summary>
        private static void SynchronizeWorkflows(Type type, Form form)
        {
            // An instance of the form class is created only to read its Workflows list.
            var workflows = ((FormBase)Activator.CreateInstance(type)).Workflows;

            using (var storage = new WorkflowStorage())
            {
                var stored = storage.GetAllWorkFlows(form);

                for (var i = 0; i < workflows.Count; i++)
                {
                    var attribute = (WorkflowAttribute)Attribute.GetCustomAttribute(workflows[i].GetType(), typeof(WorkflowAttribute));
                    // Stored workflows are matched by workflow type id, so two list items of the
                    // same type both update one stored workflow.
                    var workflow = stored.FirstOrDefault(w => w.WorkflowTypeId == workflows[i].Id);
                    var isNew = workflow == null;
                    if (isNew)
                    {
                        workflow = Workflow.Create();
                        workflow.Form = form.Id;
                        workflow.WorkflowTypeId = workflows[i].Id;
                    }

                    workflow.Name = workflows[i].Name;
                    // Without [Workflow], a workflow runs on Submitted and is active.
                    workflow.ExecutesOn = attribute != null ? attribute.ExecutesOn : FormState.Submitted;
                    // SortOrder follows the position in the list.
                    workflow.SortOrder = i;
                    if (isNew)
                        storage.InsertWorkflow(form, workflow);

                    // InsertWorkflow stores every new workflow as active; the attribute decides.
                    workflow.Active = attribute == null || attribute.Active;
                    // Every listed workflow is updated on each run, so a stored name, state, order
                    // or active flag is overwritten by the values from code.
                    storage.UpdateWorkflow(workflow);
                }

                // Only stored workflows whose Type is a WorkflowBase and whose type id is no
                // longer listed are deleted. Other stored workflows are kept.
                foreach (var workflow in stored.Where(w => w.Type is WorkflowBase && workflows.All(c => c.Id != w.WorkflowTypeId)))
                    storage.DeleteWorkflow(form, workflow);
            }
        }

        /// <summary>
        /// A record of a code-first form was submitted or approved: a new instance of its class gets
        /// the record's values in its [Field] properties, and when it validates, the action runs.
        /// </summary>
        private static void CallBack(RecordEventArgs e, Action<FormBase> action)
        {
            Type type;
            // Events without a form, and records of forms not mapped in FormTypes, are ignored.
            if (e.Form == null || !FormTypes.TryGetValue(e.Form.Id, out type))
                return;

            try
            {
                // A fresh instance is made per record, so no state carries over between records.
                var instance = (FormBase)Activator.CreateInstance(type);

                // Read-only properties are skipped. A property whose caption matches no form
                // field, or that has no value in the record, keeps the instance's default.
                foreach (var property in FieldProperties(type).Where(p => p.Key.CanWrite))
                {
                    var caption = Caption(property);
                    var field = e.Form.AllFields.FirstOrDefault(f => f.Caption == caption);
                    var recordField = field != null ? e.Record.GetRecordField(field.Id) : null;
                    if (recordField != null)
                        property.Key.SetValue(instance, ValueOf(recordField, property.Key.PropertyType));
                }

                var errors = instance.Validate().ToList();
                // Each validation error is logged, and the action is skipped.
                if (errors.Any())
                {
                    foreach (var error in errors)
                        LogHelper.Error<FormBase>("Record " + e.Record.Id + " of form '" + e.Form.Name + "' is not valid for " + type.FullName + ".", error);
                    return;
                }

                action(instance);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so they do not propagate out of the record
                // event handler.
                LogHelper.Error<FormBase>("The code-first form " + type.FullName + " failed on record " + e.Record.Id + ".", ex);
            }
        }

        /// <summary>
        /// The record field's values as the property's type: text (joined), a list of texts, or the
        /// first value converted.
        /// </summary>
        private static object ValueOf(RecordField recordField, Type type)
        {
            // A string property gets all of the field's values joined by ValuesAsString.
            if (type == typeof(string))
                return recordField.ValuesAsString();
            // The array check comes first, so string[], IEnumerable<string>, IList<string> and
            // object all receive a string[]. This leaves List<string> itself for the next check.
            if (type.IsAssignableFrom(typeof(string[])))
                return recordField.Values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)).ToArray();
            if (type.IsAssignableFrom(typeof(List<string>)))
                return recordField.Values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)).ToList();

            // Any other type takes only the first value.
            var value = recordField.Values.FirstOrDefault();
            var target = Nullable.GetUnderlyingType(type) ?? type;
            // A missing or empty first value gives the default: 0 for int, and null for int? or a
            // reference type.
            if (value == null || Convert.ToString(value, CultureInfo.InvariantCulture) == string.Empty)
                return type.IsValueType && target == type ? Activator.CreateInstance(type) : null;
            // Otherwise the value is converted with the invariant culture, so "42" becomes 42 for
            // int or int?. A value that does not convert throws, and CallBack logs it.
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
