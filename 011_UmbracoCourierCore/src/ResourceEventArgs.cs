/*
 * Wraps a resource and the item identifier it belongs to as cancelable event data, so handlers can
 * read them and set the inherited Cancel flag.
 */
namespace Umbraco.Courier.Core
{
	public class ResourceEventArgs : System.ComponentModel.CancelEventArgs
	{
		private readonly ItemIdentifier m_itemId;
		private readonly Resource m_resource;
		private readonly Item m_item;

		public ResourceEventArgs(Resource resource, ItemIdentifier itemId)
		{
			m_resource = resource;
			m_itemId = itemId;
		}

		/// <summary>
		/// ItemId is read from the item itself, so item must not be null; the other constructor
		/// leaves Item null.
		/// </summary>
		public ResourceEventArgs(Resource resource, Item item)
		{
			m_resource = resource;
			m_itemId = item.ItemId;
			m_item = item;
		}

		public ItemIdentifier ItemId
		{
			get
			{
				return m_itemId;
			}
		}

		public Resource Resource
		{
			get
			{
				return m_resource;
			}
		}

		public Item Item
		{
			get { return m_item; }
		}
	}
}
