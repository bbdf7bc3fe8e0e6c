using System;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Persistence;
using Umbraco.Core.Services;

namespace Umbraco.Courier.RepositoryProviders.Events
{
    /// <summary>
    /// Queued event "RebuildXmlStructuresForDocuments": rewrites the content XML of the published
    /// documents of one document type (the item id is the type's unique id, or its alias on hosts
    /// that transfer types by alias).
    /// </summary>
    public class RebuildXmlStructuresForDocumentsEventProvider : ItemEventProvider
    {
        /// <summary>Parameter set when the event is re-queued to run after the commit.</summary>
        internal const string AfterCommit = "afterCommit";

        public override string Alias
        {
            get { return "RebuildXmlStructuresForDocuments"; }
        }

        public override void Execute(ItemIdentifier itemId, SerializableDictionary<string, string> parameters)
        {
            // The deployment's persistence holds its write transaction until the commit; the host
            // writes through its own connection, so the rebuild waits for the commit.
            if (parameters == null || !parameters.ContainsKey(AfterCommit))
            {
                var later = parameters ?? new SerializableDictionary<string, string>();
                later[AfterCommit] = "true";
                ExecutionContext.QueueEvent(Alias, itemId, later, EventManagerSystemQueues.DBTransactionComplete);
                return;
            }

            Guid key;
            var nodeId = Guid.TryParse(itemId.Id, out key)
                ? ExecutionContext.DatabasePersistence.GetNodeId(key, UmbracoNodeObjectTypeIds.DocumentType)
                : global::Umbraco.Core.ApplicationContext.Current.Services.ContentTypeService.GetContentType(itemId.Id).Id;
            if (nodeId > 0)
                UmbracoContentHelper.UpdateContentXmlForDocumentTypes(new[] { nodeId });
        }
    }
}
