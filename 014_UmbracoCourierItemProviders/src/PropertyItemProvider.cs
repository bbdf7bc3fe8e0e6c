/*
 * Transfers the property data of a content or media node, keyed by the node's Guid. Packing loads
 * the property data and adds a dependency on the owning node, choosing the document or media
 * provider from the node's object type. Every other operation comes from GenericItemProvider.
 */
using System;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Helpers;

namespace Umbraco.Courier.ItemProviders
{
	public class PropertyItemProvider : GenericItemProvider<ContentPropertyData>
	{
		#region Constructors

		public PropertyItemProvider()
		{
			Name = "PropertyData";
			Description = "Transfers properties from any content type which supports it (media and content), it's unique key is NodeGuid";
			Id = ProviderIDCollection.propertyDataItemProviderGuid;
			ExtractionDirectory = "properties";

            Index = -30;
			ProviderIcon = "icon-document";
		}

		#endregion

        public override ContentPropertyData HandleItemPack(ItemIdentifier id)
        {
            ContentPropertyData property = DatabasePersistence.RetrieveItem<ContentPropertyData>(id);

            if (property == null)
            {
                return null;
            }

			// FindProvider never returns Guid.Empty, so this check always passes as the code
			// stands.
			var providerId = FindProvider(property.NodeObjectType);
			
			if (providerId != Guid.Empty)
            {
				var dependency = new Dependency
				{
					ItemId = ExecutionContext.CreateId(property.ContentUniqueId.ToString(), providerId),
					Name = string.Concat("Node: ", property.ContentUniqueId),
					TransferObjectWithDependency = true
				};

				property.Dependencies.Add(dependency);
			}

            return property;
        }

		/// <summary>
		/// Maps a node object type to a provider id; media goes to the media provider and anything
		/// else, including documents, to the document provider.
		/// </summary>
		private static Guid FindProvider(Guid objectType)
		{
			if (objectType == NodeObjectTypes.Document)
			{
				return ProviderIDCollection.documentItemProviderGuid;
			}
			else if (objectType == NodeObjectTypes.Media)
			{
				return ProviderIDCollection.mediaItemProviderGuid;
			}
			// Fallback to document type - most likely to be used compared to media or member
			return ProviderIDCollection.documentItemProviderGuid;
		}
    }
}
