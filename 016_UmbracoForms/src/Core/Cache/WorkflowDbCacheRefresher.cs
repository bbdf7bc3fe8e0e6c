/*
 * Cache refresher for workflows, registered under WorkflowDbCacheRefresherGuid. Its constructor
 * adds a converter to the default settings so an IWorkflow in a payload deserializes as the
 * concrete Workflow. Refresh deserializes the WorkflowPayload only to check that a workflow is
 * present. It then passes the original JSON string, not the parsed object, on to the base class.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics.CodeAnalysis;
using Umbraco.Core;
using Umbraco.Core.Cache;
using Umbraco.Forms.Core.Interfaces;
using Umbraco.Forms.Core.Models;

namespace Umbraco.Forms.Core.Cache
{
    class WorkflowDbCacheRefresher : JsonCacheRefresherBase<WorkflowDbCacheRefresher>
    {
        private readonly JsonSerializerSettings _jsonSerializerSettings;

        public WorkflowDbCacheRefresher(AppCaches appCache) : base(appCache)
        {
            _jsonSerializerSettings = FormsJsonSerializerSettings.Default;
            _jsonSerializerSettings.Converters.Add(new InterfaceJsonConverter<IWorkflow, Workflow>());
        }

        #region Define

        protected override WorkflowDbCacheRefresher This => this;

        public override Guid RefresherUniqueId { get; } = CacheKeys.WorkflowDbCacheRefresherGuid;
        public override string Name { get; } = "Umbraco Forms Workflow Cache Refresher";


        #endregion

        #region Refreshers


        [ExcludeFromCodeCoverage]
        public override void Refresh(string jsonPayload)
        {
            var deserializedPayload = JsonConvert.DeserializeObject<JsonPayloads.WorkflowPayload>(jsonPayload, _jsonSerializerSettings);
            // A payload whose Workflow is missing or null stops here, and base.Refresh is never
            // reached.
            if (deserializedPayload.Workflow is null) return;

            // DeleteWorkflow is not inspected, so a removal and an update take the same path into
            // the base class.
            base.Refresh(jsonPayload);
        }

        #endregion
    }
}
