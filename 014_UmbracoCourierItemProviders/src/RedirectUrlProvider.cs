/*
 * Provider for redirect urls. Extraction persists the incoming item, and packing loads an item and
 * adds a dependency on the document it points to, so that document is packed with it.
 */
using Umbraco.Courier.Core;
using Umbraco.Courier.ItemProviders.ItemProviders.Entities;

namespace Umbraco.Courier.ItemProviders
{
	public class RedirectUrlProvider : GenericItemProvider<RedirectUrl>
	{
		public RedirectUrlProvider()
		{
            Name = "RedirectUrl";
            Description = "Transfers redirect urls related to documents";
            Id = ItemProviderIds.redirectUrlItemProviderGuid;
            ExtractionDirectory = "redirecturl";
		}

	    public override RedirectUrl HandleItemExtract(RedirectUrl item)
	    {
	        var redirectUrl = item;
            // A null item is returned as null without touching persistence.
            if (redirectUrl == null)
                return null;

            // The persisted result is not kept; the input instance is what gets returned.
            DatabasePersistence.PersistItem(redirectUrl);

            return redirectUrl;
	    }

	    public override RedirectUrl HandleItemPack(ItemIdentifier id)
		{
            var redirectUrl = DatabasePersistence.RetrieveItem<RedirectUrl>(id);

            if (redirectUrl == null)
                return null;

            // The dependency keys the target document by ContentKey under the document provider
            // guid.
            redirectUrl.Dependencies.Add(new Dependency(ExecutionContext.CreateId(redirectUrl.ContentKey.ToString(), ItemProviderIds.documentItemProviderGuid)) { Name = "Document: " + redirectUrl.ContentKey });

            return redirectUrl;
		}
	}
}
