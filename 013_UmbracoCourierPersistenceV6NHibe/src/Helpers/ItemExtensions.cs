using System;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    internal static class ItemExtensions
    {
        /// <summary>
        /// Makes the item identifier and the stored unique id agree, copying whichever one is set
        /// to the other.
        /// </summary>
        public static void SyncUniqueId<T>(this T item, Func<T, Guid> getUniqueId, Action<T, Guid> setUniqueId) where T : Item
        {
            // get id from the item.
            var uniqueId = getUniqueId(item);

            // TryParse leaves this as Guid.Empty when the item id is not a guid, which the checks
            // below read as no predictable id.
            Guid predictableId;

            // if the item id can be parsted as a guid, 
            // but does not match the unique id
            // we cannot continue
            if (Guid.TryParse(item.ItemId.Id, out predictableId)
                && predictableId != Guid.Empty
                && uniqueId != Guid.Empty
                && predictableId != uniqueId)
            {
                // Two different non-empty guids cannot be reconciled.
                throw new InvalidOperationException("The UniqueId and the ItemId asigned to the item do not match");
            }

            //if we have a predictable id but not a unique id, 
            //just set unique it equal to prediction
            if (predictableId != Guid.Empty && uniqueId == Guid.Empty)
            {
                setUniqueId(item, predictableId);
            }

            //if we have a unique id but no predictable id,
            //set the item id to the unique id
            if (predictableId == Guid.Empty && uniqueId != Guid.Empty)
            {
                item.ItemId.Id = uniqueId.ToString();
            }
        }
    }
}
