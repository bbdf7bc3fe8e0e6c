/*
 * Base class for named actions that run against one item identifier with a set of string
 * parameters.
 */
using System;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.Core.ProviderModel
{
    public abstract class ItemEventProvider : ProviderBase
    {
        /// <summary>
        /// Fills in a new random Id and derives the name and description from the runtime type's
        /// full name.
        /// </summary>
        public ItemEventProvider()
        {
            Id = Guid.NewGuid();
            Name = GetType().FullName;
            Description = Name + " Item Event";
        }

        public abstract string Alias { get; }

        public abstract void Execute(ItemIdentifier itemId, SerializableDictionary<string, string> parameters);
    }
}
