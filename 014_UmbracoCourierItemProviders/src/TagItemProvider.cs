/*
 * Moves tags between sites: extraction writes an incoming Tag to the database, and packing reads a
 * Tag back by its identifier.
 */
using System;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders
{
    public class TagItemProvider : ItemProvider
    {
        public TagItemProvider() : base()
        {
            this.Id = ProviderIDCollection.tagItemProviderGuid;
            this.Name = "Tags";
            this.ExtractionDirectory = "tags";
            this.Description = "Transfers individual tags based on the tag word and group as key, seperated by |||";
            this.Index = 3;
        }

        public override Item HandleExtract(Item item)
        {
            // The cast throws InvalidCastException if the item is not a Tag.
            Tag itemTag = (Tag)item;
            itemTag = base.DatabasePersistence.PersistItem<Tag>(itemTag);
            // Returns the object that PersistItem returned, not the input item.
            return itemTag;
        }

        public override Item HandlePack(ItemIdentifier id)
        {
            Tag itemTag = base.DatabasePersistence.RetrieveItem<Tag>(id);
            return itemTag;
        }
    }
}
