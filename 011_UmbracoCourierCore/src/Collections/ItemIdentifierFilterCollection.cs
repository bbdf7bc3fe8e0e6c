/*
 * Keeps a lookup from provider id strings to lists of wildcard id patterns, and answers whether an
 * item or a provider matches it. Filters are added through AddFilter: the provider key "*" holds
 * patterns for any provider, and the id "*" is used for a whole provider. Inclusive inverts the
 * result of each pattern check. When it is false, a check is true when a pattern fits. When it is
 * true, a check is true when none fits. The lookup can be saved to and loaded from a file through
 * Serializer, and Dispose drops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Umbraco.Courier.Core.Serialization;
using Umbraco.Courier.Core.Helpers;

namespace Umbraco.Courier.Core.Collections
{
    public class ItemIdentifierFilterCollection : IDisposable, ISerializable
    {
        #region Static Helper Methods
        /// <summary>
        /// Reads the whole file into memory and passes the bytes to Serializer to rebuild a
        /// collection. Save writes the current instance using its runtime type.
        /// </summary>
        public static ItemIdentifierFilterCollection Load(string file)
        {
            byte[] data = File.ReadAllBytes(file);
            return Serializer.Deserialize<ItemIdentifierFilterCollection>(data);
        }

        public void Save(string file)
        {
            Serializer.SerializeToFile(this, this.GetType(), file);
        }
        #endregion

        #region Standard Filter Helper Methods
        /// <summary>
        /// Registers the id pattern "*" under four provider ids and leaves Inclusive at its default
        /// of false.
        /// </summary>
        public static ItemIdentifierFilterCollection DeveloperDataOnly()
        {
            var output = new ItemIdentifierFilterCollection();
            output.AddFilter(ItemProviderIds.documentItemProviderGuid);
            output.AddFilter(ItemProviderIds.propertyDataItemProviderGuid);
            output.AddFilter(ItemProviderIds.mediapropertyDataItemProviderGuid);
            output.AddFilter(ItemProviderIds.mediaItemProviderGuid);
            return output;
        }
        #endregion

        public bool Inclusive { get; set; }

        #region Filter Collection Logic
        public bool IsMatch(ItemIdentifier itemId)
        {
            var providerId = itemId.ProviderId.ToString();
            var id = itemId.Id;

            // first check for item level matches
            if (IsProviderMatch(providerId, id))
            {
                // A true first check returns !Inclusive without looking at the "*" provider key; a
                // false one lets the "*" patterns decide. Example: for a provider absent from the
                // lookup, with Inclusive true, the first check returns true and the answer is
                // false at once, but with Inclusive false the first check returns false and the
                // "*" key is consulted.
                if (!Inclusive)
                    return true;

                return false;
            }

            // then check for provider level matches
            return IsProviderMatch("*", id);
        }

        public bool IsMatch(ItemProvider provider)
        {
            // Passes "*" as the item, so only patterns under this provider's own key are tried and
            // the "*" provider key is never consulted.
            var providerId = provider.Id.ToString();

            // only check provider level matches
            return IsProviderMatch(providerId, "*");
        }

        private bool IsProviderMatch(string provider, string item)
        {
            #region null checks
            // With no filters added, or after Dispose, every check returns Inclusive.
            if (index == null)
            {
                if (Inclusive)
                    return true;

                return false;
            }

            if (!index.ContainsKey(provider))
            {
                if (Inclusive)
                    return true;

                return false;
            }
            #endregion

            // Patterns are tried in insertion order, and the first one that fits ends the search.
            foreach (var current in index[provider])
            {
                if (IO.WildCardMatch(current, item))
                    return Inclusive ? false : true;
            }

            // we didn't find a match for this provider after checking for wildcard matches
            if (Inclusive)
                return true;

            return false;
        }
        #endregion

        #region Helper Methods to Add Filters
        public void AddFilter(string id, Guid provider)
        {
            AddFilterInternal(id, provider.ToString());
        }

        public void AddFilter(Guid provider)
        {
            AddFilter("*", provider);
        }

        public void AddFilter(string id)
        {
            AddFilterInternal(id, "*");
        }

        /// <summary>
        /// Creates the lookup on first use. A new provider key gets a fresh list holding the id,
        /// and an id already listed under that provider is not added twice.
        /// </summary>
        private void AddFilterInternal(string id, string provider)
        {
            if (index == null)
                index = new SerializableDictionary<string, List<string>>();

            if (!index.ContainsKey(provider))
            {
                index.Add(provider, new List<string>());
                index[provider].Add(id);
            }
            else
            {
                var items = index[provider];
                if (!items.Contains(id))
                    items.Add(id);
            }
        }

        /// <summary>
        /// Exposes the same dictionary instance that IsProviderMatch reads, so changes made through
        /// it affect matching directly; setting null returns the collection to its empty behaviour.
        /// </summary>
        public SerializableDictionary<string, List<string>> Filters
        {
            get { return index; }
            set { index = value; }
        }

        private SerializableDictionary<string, List<string>> index { get; set; }
        #endregion

        /// <summary>
        /// After this, checks behave as if no filters exist, and a later AddFilter starts a new
        /// lookup.
        /// </summary>
        public void Dispose()
        {
            this.index = null;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            throw new NotImplementedException();
        }
    }

}
