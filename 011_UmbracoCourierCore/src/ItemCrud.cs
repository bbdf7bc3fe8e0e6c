/*
 * Two-layer base for per-item-type storage. ItemCrud exposes generic Delete, Persist, Retrieve and
 * AvailableItems methods that accept any Item type. ItemCrud<T> seals those methods and forwards
 * them to strongly typed abstract methods for its single T. ExecutionContext must be assigned
 * before the property is read.
 */
using System;
using System.Collections.Generic;
using Umbraco.Courier.Core.Common.Extensions;

namespace Umbraco.Courier.Core
{
    public abstract class ItemCrud
    {
        private ExecutionContext _executionContext;

        public ExecutionContext ExecutionContext
        {
            get
            {
                // Reading it while unset throws instead of returning null, so a missing assignment
                // fails at the first access.
                if (_executionContext == null)
                {
                    throw new NullReferenceException("The ExecutionContext has not been set, perhaps you haven't resolved the current ItemCrud instance from the ItemCrudResolver?");
                }
                return _executionContext;
            }
            set { _executionContext = value; }
        }

        public virtual List<SystemItem> AvailableItems<T>() where T : Item
        {
            return AvailableItems<T>(null);
        }

        /// <summary>
        /// The default is an empty list; the parameterless overload also lands here, with a null
        /// id.
        /// </summary>
        public virtual List<SystemItem> AvailableItems<T>(ItemIdentifier itemId) where T : Item
        {
            return new List<SystemItem>();
        }

        public abstract bool DeleteItem<T>(ItemIdentifier itemId) where T : Item;
        public abstract T PersistItem<T>(T item) where T : Item;
        public abstract T RetrieveItem<T>(ItemIdentifier itemId) where T : Item;
    }

    public abstract class ItemCrud<T> : ItemCrud where T : Item
    {
        public virtual List<SystemItem> AvailableItems(ItemIdentifier itemId)
        {
            return new List<SystemItem>();
        }

        /// <summary>
        /// The T1 type argument is ignored: each sealed override routes the call to the typed
        /// method for T.
        /// </summary>
        public sealed override List<SystemItem> AvailableItems<T1>()
        {
            return AvailableItems(null);
        }

        public sealed override List<SystemItem> AvailableItems<T1>(ItemIdentifier itemId)
        {
            return AvailableItems(itemId);
        }

        public sealed override bool DeleteItem<T1>(ItemIdentifier itemId)
        {
            return this.DeleteItem(itemId);
        }

        public abstract bool DeleteItem(ItemIdentifier itemId);

        /// <summary>
        /// Both conversions use as. An item that is not a T reaches PersistItem as null, and a
        /// result that is not a T1 comes back as null.
        /// </summary>
        public sealed override T1 PersistItem<T1>(T1 item)
        {
            return this.PersistItem(item as T) as T1;
        }

        public abstract T PersistItem(T item);

        public sealed override T1 RetrieveItem<T1>(ItemIdentifier itemId)
        {
            // A retrieved T that is not a T1 is returned as null rather than throwing.
            return this.RetrieveItem(itemId) as T1;
        }

        public abstract T RetrieveItem(ItemIdentifier itemId);
    }
}
