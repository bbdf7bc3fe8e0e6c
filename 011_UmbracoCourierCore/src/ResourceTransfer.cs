/*
 * A serializable request to move one resource for an item, with the item type kept as an
 * assembly-qualified name string.
 */
using System;

namespace Umbraco.Courier.Core
{
    [Serializable]
    public class ResourceTransfer
    {
        public ItemIdentifier ItemID { get; set; }
        public string ItemType { get; set; }
        public Resource Resource { get; set; }
        public bool OverWrite { get; set; }

		public Type GetItemType()
		{
			// Type.GetType returns null when the stored name cannot be resolved.
			return Type.GetType(ItemType);
		}

		public void SetItemType(Type type)
		{
			ItemType = type.AssemblyQualifiedName;
		}
    }
}
