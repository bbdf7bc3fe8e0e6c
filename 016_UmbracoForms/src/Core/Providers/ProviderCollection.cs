/*
 * Discovers provider classes of one kind, orders them by priority, and creates fresh instances on
 * request. One subclass per provider kind exposes a shared Instance through Singleton, so
 * discovery runs once per kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Umbraco.Core;
using Umbraco.Forms.Core.Attributes;
using Umbraco.Forms.Core.Common;

namespace Umbraco.Forms.Core.Providers
{
    /// <summary>The providers of T found in the loaded assemblies and bin/ (once); every call returns new
    /// instances, since providers carry per-use state. Sorted by [Priority], highest first.</summary>
    public class ProviderCollection<T> where T : ProviderBase
    {
        /// <summary>
        /// Filled on first use and never refreshed, so types loaded afterwards are not seen.
        /// </summary>
        private List<Type> _types;

        private List<Type> Types
        {
            get
            {
                return _types ?? (_types = TypeFinder.FindClassesOfType<T>()
                    .Where(t => t.GetConstructor(Type.EmptyTypes) != null)
                    .OrderByDescending(t => t.GetCustomAttribute<PriorityAttribute>(true)?.Priority ?? 0).ToList());
            }
        }

        public List<T> GetProviders()
        {
            // A constructor that throws stops the whole call.
            return Types.Select(t => (T)Activator.CreateInstance(t)).ToList();
        }

        /// <summary>A new instance of the provider with this id; null when unknown.</summary>
        public T GetProvider(Guid id)
        {
            // Creates every provider to find one; when ids repeat, the first match in priority
            // order wins.
            return GetProviders().FirstOrDefault(p => p.Id == id);
        }
    }

    public class FieldTypeProviderCollection : ProviderCollection<FieldType>
    {
        public static FieldTypeProviderCollection Instance { get { return Singleton<FieldTypeProviderCollection>.Instance; } }
    }

    public class WorkflowTypeProviderCollection : ProviderCollection<WorkflowType>
    {
        public static WorkflowTypeProviderCollection Instance { get { return Singleton<WorkflowTypeProviderCollection>.Instance; } }
    }

    public class FieldPreValueSourceTypeProviderCollection : ProviderCollection<FieldPreValueSourceType>
    {
        public static FieldPreValueSourceTypeProviderCollection Instance { get { return Singleton<FieldPreValueSourceTypeProviderCollection>.Instance; } }
    }

    public class FormDataSourceTypeProviderCollection : ProviderCollection<FormDataSourceType>
    {
        public static FormDataSourceTypeProviderCollection Instance { get { return Singleton<FormDataSourceTypeProviderCollection>.Instance; } }
    }

    public class RecordActionTypeProviderCollection : ProviderCollection<RecordActionType>
    {
        public static RecordActionTypeProviderCollection Instance { get { return Singleton<RecordActionTypeProviderCollection>.Instance; } }
    }

    public class RecordsetActionTypeProviderCollection : ProviderCollection<RecordsetActionType>
    {
        public static RecordsetActionTypeProviderCollection Instance { get { return Singleton<RecordsetActionTypeProviderCollection>.Instance; } }
    }

    public class ExportTypeProviderCollection : ProviderCollection<ExportType>
    {
        public static ExportTypeProviderCollection Instance { get { return Singleton<ExportTypeProviderCollection>.Instance; } }
    }
}
