/*
 * Transfers language definitions. Extraction saves the incoming item through DatabasePersistence
 * and returns the persisted result, not the object passed in.
 */
using System;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Helpers;

namespace Umbraco.Courier.ItemProviders
{
	public class LanguageItemProvider : GenericItemProvider<Language>
	{
		#region Constructors

		public LanguageItemProvider()
		{
			Name = "Languages";
			Description = "Transfers configured languages";
			Id = ProviderIDCollection.languageItemProviderGuid;
			ExtractionDirectory = "language";
			Index = -100;
			ProviderIcon = "icon-flag-alt";
		}

		#endregion

		#region Methods

		public override Language HandleItemExtract(Language item)
		{
			var newItem = item;
            newItem = DatabasePersistence.PersistItem(newItem);

			// The cache clear is queued for deployment completion, so it runs once after all items
			// rather than per language.
			ExecutionContext.QueueEvent("ClearLanguageCache", null, null, EventManagerSystemQueues.DeploymentComplete);

		    return newItem;
		}

		#endregion
	}
}
