using System;
using System.Collections;
using System.Collections.Generic;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// This is used where a collection or object is exposed outside of this library but we don't want it to be editable
    /// </summary>
    /// <remarks>
    /// This is mostly used to wrap current 'standard' collections and allows us to expose an object to other libraries that is not
    /// editable or to expose a defined collection type which is backed by the internal list without a reference to the collection type.
    /// This is a somewhat lazy way to return a readonly collection if we have defined custom collection requirements.
    /// </remarks>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TVal"></typeparam>
    internal class ReadOnlyDictionaryWrapper<TKey, TVal> : IReadOnlyDictionary<TKey, TVal>
    {
        /// <summary>
        /// This holds a factory, not a dictionary. Every member calls it again, so the wrapper
        /// reflects whatever dictionary it returns at that moment and never copies entries.
        /// </summary>
        private readonly Func<IDictionary<TKey, TVal>> _inner;

        /// <summary>
        /// Only the factory is checked for null. If it later returns null, the failure shows up
        /// when a member is used.
        /// </summary>
        public ReadOnlyDictionaryWrapper(Func<IDictionary<TKey, TVal>> inner)
        {
            if (inner == null)
            {
                throw new ArgumentNullException("inner");
            }
            _inner = inner;
        }

        public IEnumerator<KeyValuePair<TKey, TVal>> GetEnumerator()
        {
            return _inner().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count
        {
            get { return _inner().Count; }
        }


        public bool ContainsKey(TKey key)
        {
            return _inner().ContainsKey(key);
        }

        public bool TryGetValue(TKey key, out TVal value)
        {
            return _inner().TryGetValue(key, out value);
        }

        public TVal this[TKey key]
        {
            get { return _inner()[key]; }
        }

        public IEnumerable<TKey> Keys
        {
            get { return _inner().Keys; }
        }

        public IEnumerable<TVal> Values
        {
            get { return _inner().Values; }
        }
    }
}
