/*
 * Adapts the untyped ItemProvider hooks to one item type T. Each sealed override casts its Item
 * argument to T and forwards it to a virtual typed method, so subclasses override the typed method
 * instead. By default, listing, extracting and packing go to DatabasePersistence, and
 * deserializing goes to Serializer. Post-processing casts the base class result back to T.
 */
using System.IO;

namespace Umbraco.Courier.Core
{
	using Serialization;

	public class GenericItemProvider<T> : ItemProvider where T : Item
	{
		public GenericItemProvider()
		{
			var name = typeof (T).Name;
			// TrimEnd strips every trailing 's' before one is appended. A type named "Page"
			// becomes "Pages", and "Settings" is first cut to "Setting" and then becomes
			// "Settings" again.
			Name = name.TrimEnd(new [] {'s'}) + "s";
			ExtractionDirectory = name.ToLower();
			Description = name + " Item Provider";
			Index = 5;
		}

    public override System.Collections.Generic.List<SystemItem> AvailableSystemItems()
	  {
	    return DatabasePersistence.AvailableItems<T>();
	  }

    public override System.Collections.Generic.List<SystemItem> AvailableSystemItems(ItemIdentifier itemId)
	  {
	    return DatabasePersistence.AvailableItems<T>(itemId);
	  }

    public virtual T HandleItemExtract(T item)
		{
			return DatabasePersistence.PersistItem(item);
		}

		public virtual T HandleItemPack(ItemIdentifier id)
		{
			return DatabasePersistence.RetrieveItem<T>(id);
		}

		public virtual T HandleItemPostProcess(T item)
		{
			// The call must go to base, because this class's sealed HandlePostProcess forwards
			// straight back here and would recurse without end.
			return (T) base.HandlePostProcess(item);
		}

		[System.Obsolete("Use the HandleItemDeserialize method with a stream instead")]
		public virtual T HandleItemDeserialize(ItemIdentifier id, byte[] byteArray)
		{
            return Serializer.Deserialize<T>(byteArray);
		}

		public virtual T HandleItemDeserialize(ItemIdentifier id, Stream stream)
		{
            return Serializer.Deserialize<T>(stream);            
		}

		public sealed override Item HandleExtract(Item item)
		{
			// The cast throws InvalidCastException when the item is not a T.
			return HandleItemExtract((T) item);
		}

		public sealed override Item HandlePack(ItemIdentifier id)
		{
			return HandleItemPack(id);
		}

		[System.Obsolete("Use the HandleDeserialize method with a stream instead")]
		public sealed override Item HandleDeserialize(ItemIdentifier id, byte[] byteArray)
		{
			return HandleItemDeserialize(id, byteArray);
		}

		public sealed override Item HandleDeserialize(ItemIdentifier id, Stream stream)
		{
			return HandleItemDeserialize(id, stream);
		}

		public sealed override Item HandlePostProcess(Item item)
		{
			return HandleItemPostProcess((T) item);
		}
	}
}
