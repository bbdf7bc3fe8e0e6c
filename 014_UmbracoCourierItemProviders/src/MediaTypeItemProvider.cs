/*
 * Transfers media types by reusing the shared content-type provider logic and supplying
 * media-specific setting keys and name prefixes. Extraction adds media cache clearing and, when
 * aliases changed, rebuilds media XML structures and queues a cache refresh and search index
 * rebuild after deployment. Packing normalises an empty description to null.
 */
using System;
using System.Linq;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.ItemProviders
{
	public class MediaTypeItemProvider : ContentTypeItemProvider<MediaType>
	{
		#region Constructors

		public MediaTypeItemProvider()
		{
			Id = ItemProviderIds.mediaTypeItemProviderGuid;
			Name = "Media types";
			Description = "Transfers media types";
			ExtractionDirectory = "mediatypes";
			Index = -50;

			ProviderIcon = "icon-autofill";
		}

		#endregion

		#region Properties

		protected override string IncludeContentTypesSettingsKey
		{
			// This key names the setting that decides whether child media types are included.
			get { return "includeChildMediaTypes"; }
		}

		protected override string MasterContentTypeNamePrefix
		{
			get { return "Media type: "; }
		}

		protected override string AllowedContentTypesNamePrefix
		{
			get { return "Media type: "; }
		}

		#endregion

		#region Methods

		public override MediaType HandleItemExtract(MediaType item)
		{
			// Steps 1 - 5
			base.HandleItemExtract(item);

			// Step 6 - Difference here...
			ExecutionContext.QueueEvent("ClearMediaTypeCache", item.ItemId, null, EventManagerSystemQueues.ExtractionComplete);

			// Step 7 - Difference here...
			if (item.AnyAliasesChanged)
			{
				// These three events run only when an alias changed, since stored media data and
				// indexes depend on aliases.
				ExecutionContext.QueueEvent("RebuildXmlStructuresForMedia", item.ItemId, null, EventManagerSystemQueues.ExtractionComplete);
				ExecutionContext.QueueEvent("RefreshCache", null, null, EventManagerSystemQueues.DeploymentComplete);
				ExecutionContext.QueueEvent("RebuildLuceneIndexes", null, null, EventManagerSystemQueues.DeploymentComplete);
			}

			return item;
		}

		public override MediaType HandleItemPack(Umbraco.Courier.Core.ItemIdentifier id)
		{
			var result = base.HandleItemPack(id);

			// A null result from the base pack is passed straight through.
			if(result == null){ return null; }

			// Building from '@Html.Raw(item.Description)' this is stored as '' so we need to match with database
			if (result.Description == string.Empty)
			{
				// Turning "" into null makes the packed value match what the database holds, so an
				// empty description does not show up as a difference.
				result.Description = null;
			}

			return result;
		}

		#endregion
	}
}
