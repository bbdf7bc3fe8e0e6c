/*
 * Transfers relation types through the generic provider and, after each extraction, queues a
 * ClearRelationTypeCache event for the item on the BackOfficeBeforeInstall queue.
 */
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.ItemProviders
{
    public class RelationTypeProvider : GenericItemProvider<RelationType>
    {
        #region Constructors

        public RelationTypeProvider()
            : base()
        {
            this.Id = ProviderIDCollection.relationTypeItemProviderGuid;
        }
        #endregion

        #region Overrides
        public override RelationType HandleItemExtract(RelationType item)
        {
            var returnItem = base.HandleItemExtract(item);
            // The event is queued only after the base extract returns, so nothing is queued if
            // extraction throws.
            base.ExecutionContext.QueueEvent("ClearRelationTypeCache", item.ItemId, null, EventManagerSystemQueues.BackOfficeBeforeInstall);
            return returnItem;
        }
        #endregion
    }
}
