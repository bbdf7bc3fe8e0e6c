/*
 * Holds five Forms collections, each inside a Lazy wrapper passed to the constructor, and exposes
 * each one through a read-only property. Each property reads the Value of its wrapper, so a
 * collection is built only on the first read of its property, and every later read returns that
 * same instance. Building the context itself creates none of the collections.
 */
using System;
using Umbraco.Forms.Core.Providers;

namespace Umbraco.Forms.Core.Services
{
    /// <summary>
    /// Represents the Forms service context, which provides
    /// access to all Forms services.
    /// </summary>
    public class FormsServiceContext
    {
        private readonly Lazy<FieldCollection> _fieldCollection;
        private readonly Lazy<FieldPreValueSourceTypeProviderCollection> _fieldPreValueSourceTypeProviderCollection;
        private readonly Lazy<WorkflowTypeProviderCollection> _workflowTypeProviderCollection;
        private readonly Lazy<FieldTypeProviderCollection> _fieldTypeProviderCollection;
        private readonly Lazy<DataSourceCollection> _dataSourceCollection;

        /// <summary>
        /// The parameter order differs from the field order, but every parameter has its own Lazy
        /// type, so swapped arguments fail to compile. Nulls are not checked, so a null wrapper
        /// fails only when its property is read.
        /// </summary>
        public FormsServiceContext(
            Lazy<FieldCollection> fieldCollection,
            Lazy<DataSourceCollection> dataSourceCollection,
            Lazy<FieldPreValueSourceTypeProviderCollection> fieldPreValueSourceTypeProviderCollection,
            Lazy<WorkflowTypeProviderCollection> workflowTypeProviderCollection,
            Lazy<FieldTypeProviderCollection> fieldTypeProviderCollection)
        {
            _fieldCollection = fieldCollection;
            _fieldPreValueSourceTypeProviderCollection = fieldPreValueSourceTypeProviderCollection;
            _workflowTypeProviderCollection = workflowTypeProviderCollection;
            _fieldTypeProviderCollection = fieldTypeProviderCollection;
            _dataSourceCollection = dataSourceCollection;
        }

        public FieldCollection FieldCollection => _fieldCollection.Value;

        public FieldPreValueSourceTypeProviderCollection FieldPreValueSourceTypeProviderCollection => _fieldPreValueSourceTypeProviderCollection.Value;

        public WorkflowTypeProviderCollection WorkflowTypeProviderCollection => _workflowTypeProviderCollection.Value;

        public FieldTypeProviderCollection FieldTypeProviderCollection => _fieldTypeProviderCollection.Value;

        public DataSourceCollection DataSourceCollection => _dataSourceCollection.Value;
    }
}
