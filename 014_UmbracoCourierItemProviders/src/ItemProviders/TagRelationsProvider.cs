/*
 * Transfers the tag relations that belong to one node, identified by that node's id. Packing loads
 * the relations, works out from the node's object type which property-data provider covers the
 * node, and makes that node's property data a dependency. Extracting writes the received relations
 * straight to the database instead of calling the base extract, and returns whatever PersistItem
 * returns.
 */
using Umbraco.Courier.Core;
using Umbraco.Courier.Persistence;

namespace Umbraco.Courier.ItemProviders.ItemProviders
{
    public class TagRelationsProvider : GenericItemProvider<TagRelations>
    {
        #region Constructors

        public TagRelationsProvider()
            : base()
        {
            this.Id = ProviderIDCollection.tagRelationsProviderGuid;
            this.Name = "Tag Relations";
            this.ExtractionDirectory = "tagrelations";
            this.Description = "Transfers tags for document properties, the id is the id of the document these relations belong to";
        }

        #endregion

        #region Overrides

        public override TagRelations HandleItemExtract(TagRelations item)
        {
            var returnItem = item;

            // Save item
            returnItem = base.DatabasePersistence.PersistItem(returnItem);

            return returnItem;
        }

        /// <summary>
        /// Packages the tag relations
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override TagRelations HandleItemPack(ItemIdentifier id)
        {
            var item = base.DatabasePersistence.RetrieveItem<TagRelations>(id);

            if (item == null)
            {
                return null;
            }

            var providerId = NodeObjectTypes.GetCourierProviderFromNodeObjectType(item.AssociatedNodeObjectType);

            // Relations whose node object type maps to no provider are not packed at all; null is
            // returned as for a missing item.
            if (providerId == null)
            {
                return null;
            }

            // Only the document provider selects document property data. Every other provider id
            // falls through to media property data, not just the media provider's.
            var propertyDataProviderId = providerId == ProviderIDCollection.documentItemProviderGuid
                ? ProviderIDCollection.propertyDataItemProviderGuid
                : ProviderIDCollection.mediapropertyDataItemProviderGuid;

            // The dependency reuses the associated node id as its item id under the chosen
            // property-data provider.
            item.Dependencies.Add(new Dependency(this.ExecutionContext.CreateId(item.AssociatedNodeId.ToString(), propertyDataProviderId))
                                      {
                                          Name = "Properties:" + item.AssociatedNodeId
                                      });

            return item;
        }

        #endregion
    }
}
