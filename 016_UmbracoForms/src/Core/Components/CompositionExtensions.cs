/*
 * Extension methods on Composition that hand composers the Forms collection builders (field types,
 * field prevalue sources, record actions, record-set actions, data sources, workflows and
 * exporters), so they can enumerate the registered types or append new ones. Each method resolves
 * its builder through GetInstance on the composition's LightInject container, so the builder must
 * already be registered there. Whether two calls return the same builder object depends on how the
 * container registered it.
 */
using LightInject;
using Umbraco.Core.Components;
using Umbraco.Forms.Core.Providers;

// ReSharper disable once CheckNamespace
namespace Umbraco.Forms.Core.Components
{
    public static class CompositionExtensions
    {
        // gets the FieldCollectionBuilder
        // can then enumerate field types, and append to types
        public static FieldCollectionBuilder FormsFields(this Composition composition)
            => composition.Container.GetInstance<FieldCollectionBuilder>();

        public static FieldPreValueSourceCollectionBuilder FormsFieldPreValueSources(this Composition composition)
            => composition.Container.GetInstance<FieldPreValueSourceCollectionBuilder>();
        
        public static RecordActionCollectionBuilder FormsRecordActions(this Composition composition)
            => composition.Container.GetInstance<RecordActionCollectionBuilder>();

        public static RecordSetActionCollectionBuilder FormsRecordsetActions(this Composition composition)
            => composition.Container.GetInstance<RecordSetActionCollectionBuilder>();

        public static DataSourceCollectionBuilder FormsDataSources(this Composition composition)
            => composition.Container.GetInstance<DataSourceCollectionBuilder>();

        /// <summary>
        /// Written with a block body rather than an expression body, but it resolves the builder
        /// the same way as the other methods.
        /// </summary>
        public static WorkflowCollectionBuilder FormsWorkflows(this Composition composition)
        {
            return composition.Container.GetInstance<WorkflowCollectionBuilder>();
        }

        public static ExportCollectionBuilder FormsExporters(this Composition composition)
            => composition.Container.GetInstance<ExportCollectionBuilder>();
    }
}
