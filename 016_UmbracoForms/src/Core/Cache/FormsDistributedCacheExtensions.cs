/*
 * Extension methods on Umbraco's DistributedCache that broadcast changes to forms, workflows,
 * prevalue sources and data sources to their cache refreshers. Each per-entity method wraps the
 * changed object in a payload with a delete flag. It serializes the payload with
 * FormsJsonSerializerSettings.Default and sends the JSON through RefreshByJson under a refresher
 * guid from CacheKeys. Refresh and Remove pairs differ only in that flag, so removal is signalled
 * inside the payload rather than through a separate remove call. RefreshAllPreValueRuntimeCache is
 * the one method that sends no payload.
 */
using Newtonsoft.Json;
using System;
using Umbraco.Core;
using Umbraco.Core.Logging;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Interfaces;
using Umbraco.Forms.Core.Models;
using Umbraco.Forms.Core.Providers.DataSources;
using Umbraco.Forms.Core.Services;
using Umbraco.Web.Cache;

namespace Umbraco.Forms.Core.Cache
{
    /// <summary>
    /// Extension methods for the DistributedCache, to support the forms cache refreshers.
    /// </summary>
    [Obsolete("When storing in DB use IFormsDBDistributedCache")]
    public static class FormsDistributedCacheExtensions
    {
        [Obsolete("When storing in DB use IFormsDBDistributedCache")]
        public static void RefreshFormsCache(this DistributedCache dc, Form form)
        {
            // DeleteForm false marks an update; RemoveFormsCache builds the same payload type with
            // true, and the whole Form object travels inside it.
            var payload = new JsonPayloads.FormPayload { DeleteForm = false, Form = form };
            var serializedPayload = JsonConvert.SerializeObject(payload, FormsJsonSerializerSettings.Default);

            // The serialized string goes to whichever refresher is registered under
            // FormsCacheRefresherGuid on each server, which receives the payload as JSON.
            dc.RefreshByJson(CacheKeys.FormsCacheRefresherGuid, serializedPayload);

        }

        [Obsolete("When storing in DB use IFormsDBDistributedCache")]
        public static void RemoveFormsCache(this DistributedCache dc, Form form)
        {
            // Removal is expressed only by DeleteForm = true; the call that follows is the same
            // RefreshByJson used for a refresh, not a remove-by-id.
            var payload = new JsonPayloads.FormPayload { DeleteForm = true, Form = form };
            var serializedPayload = JsonConvert.SerializeObject(payload, FormsJsonSerializerSettings.Default);

            dc.RefreshByJson(CacheKeys.FormsCacheRefresherGuid, serializedPayload);

        }

        [Obsolete("When storing in DB use IFormsDBDistributedCache")]
        public static void RefreshWorkflowCache(this DistributedCache dc, IWorkflow workflow)
        {
            var payload = new JsonPayloads.WorkflowPayload { DeleteWorkflow = false, Workflow = workflow };
            // These are the same shared settings the refreshers in this namespace start from when
            // they deserialize, which keeps both ends consistent.
            var serializedPayload = JsonConvert.SerializeObject(payload, FormsJsonSerializerSettings.Default);

            dc.RefreshByJson(CacheKeys.WorkflowCacheRefresherGuid, serializedPayload);

        }

        [Obsolete("When storing in DB use IFormsDBDistributedCache")]
        public static void RemoveWorkflowCache(this DistributedCache dc, IWorkflow workflow)
        {
            // The workflow is carried as its IWorkflow interface, so reading it back into an
            // object needs a converter that names a concrete type.
            var payload = new JsonPayloads.WorkflowPayload { DeleteWorkflow = true, Workflow = workflow };
            var serializedPayload = JsonConvert.SerializeObject(payload, FormsJsonSerializerSettings.Default);
            dc.RefreshByJson(CacheKeys.WorkflowCacheRefresherGuid, serializedPayload);

        }

        [Obsolete("When storing in DB use IFormsDBDistributedCache")]
        public static void RefreshAllPreValueRuntimeCache(this DistributedCache dc)
        {
            // No payload is sent; the prevalue refresher is asked to refresh everything rather
            // than a single prevalue source.
            dc.RefreshAll(CacheKeys.PreValueCacheRefresherGuid);
        }

        [Obsolete("When storing in DB use IFormsDBDistributedCache")]
        public static void RefreshPreValueCache(this DistributedCache dc, IFieldPreValueSource fieldPreValueSource)
        {
            // A refresh and a remove for a prevalue source share PreValueCacheRefresherGuid and
            // differ only in DeletePreValue.
            var payload = new JsonPayloads.PreValuePayload { DeletePreValue = false, PreValue = fieldPreValueSource };
            var serializedPayload = JsonConvert.SerializeObject(payload, FormsJsonSerializerSettings.Default);
            dc.RefreshByJson(CacheKeys.PreValueCacheRefresherGuid, serializedPayload);

        }

        [Obsolete("When storing in DB use IFormsDBDistributedCache")]
        public static void RemovePreValueCache(this DistributedCache dc, IFieldPreValueSource fieldPreValueSource)
        {
            var payload = new JsonPayloads.PreValuePayload { DeletePreValue = true, PreValue = fieldPreValueSource };
            var serializedPayload = JsonConvert.SerializeObject(payload, FormsJsonSerializerSettings.Default);
            dc.RefreshByJson(CacheKeys.PreValueCacheRefresherGuid, serializedPayload);
        }

        [Obsolete("When storing in DB use IFormsDBDistributedCache")]
        public static void RefreshDataSourceCache(this DistributedCache dc, FormDataSource dataSource)
        {
            // The FormDataSource is embedded whole, so anything serializable on it ends up in the
            // broadcast JSON.
            var payload = new JsonPayloads.DataSourcePayload { DeleteDataSource = false, DataSource = dataSource };
            var serializedPayload = JsonConvert.SerializeObject(payload, FormsJsonSerializerSettings.Default);
            dc.RefreshByJson(CacheKeys.DataSourceCacheRefresherGuid, serializedPayload);
        }

        [Obsolete("When storing in DB use IFormsDBDistributedCache")]
        public static void RemoveDataSourceCache(this DistributedCache dc, FormDataSource dataSource)
        {
            // DeleteDataSource true is the only difference from RefreshDataSourceCache; both go to
            // DataSourceCacheRefresherGuid.
            var payload = new JsonPayloads.DataSourcePayload { DeleteDataSource = true, DataSource = dataSource };
            var serializedPayload = JsonConvert.SerializeObject(payload, FormsJsonSerializerSettings.Default);
            dc.RefreshByJson(CacheKeys.DataSourceCacheRefresherGuid, serializedPayload);
        }

    }
}
