/*
 * Identifies an item by a string id plus a provider Guid, written as the unique key
 * "id_providerGuid" and parsed back by splitting at the last underscore. Equality and hashing use
 * the first non-blank id assigned (_hashedId) and the provider id, ignoring case. Id can later
 * change to an alias without changing equality. ProviderId can be set only once from Guid.Empty.
 * Comparing an instance whose hashed id was never set throws, and so does hashing it, unless its
 * id is the empty string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Umbraco.Courier.Core.Common.Extensions;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Represents an ItemIdentifier
    /// </summary>
    /// <remarks>
    /// Struct has been removed since compared by string value differs on GetHashCode
    /// </remarks>
    [DebuggerDisplay("{ToString()}")]
    public sealed class ItemIdentifier : IEquatable<ItemIdentifier>, IComparable<ItemIdentifier>
    {
        /// <summary>
        /// The id that equality and hashing use; null until a non-blank id is supplied, and
        /// unchanged by later alias assignments to Id.
        /// </summary>
        private string _hashedId;
        private string _id;
        private Guid _providerId;
        /// <summary>
        /// Built lazily by UniqueKey and cached, so it keeps the Id and ProviderId values present
        /// at its first call.
        /// </summary>
        private string _uniqueKey;

        private static readonly IEqualityComparer<ItemIdentifier> IdComparerInstance = new IdProviderIdEqualityComparer();

        public ItemIdentifier(string id, Guid providerID)
        {
            // A blank id is stored as the empty string but leaves _hashedId null, so Equals on
            // this instance throws until Id is set or GetHashCode adopts the empty string.
            if (string.IsNullOrWhiteSpace(id))
            {
                _id = string.Empty;
            }
            else
            {
                _id = id;
                _hashedId = id;
            }

            _providerId = providerID;
        }

        /// <summary>
        /// Construct with a unique key
        /// </summary>
        /// <param name="uniqueKey"></param>
        /// <remarks>The unique key is parsed to get the Id and Provider Id</remarks>
        public ItemIdentifier(string uniqueKey)
        {
            string id;
            Guid providerId;
            // Unlike Parse, this keeps whatever ParseParts returns as the hashed id, including an
            // empty id from a key made of "_" followed by a Guid.
            ParseParts(uniqueKey, out id, out providerId);
            _id = id;
            _hashedId = id;
            _providerId = providerId;
        }

        public ItemIdentifier()
        {
        }

        /// <summary>
        /// Parses the unique key to get the Id and ProviderId
        /// </summary>
        /// <param name="uniqueKey"></param>
        public static ItemIdentifier Parse(string uniqueKey)
        {
            string id;
            Guid providerId;
            ParseParts(uniqueKey, out id, out providerId);            
            // Goes through the (id, providerId) constructor, so an empty parsed id leaves the
            // hashed id null.
            return new ItemIdentifier(id, providerId);
        }

        public static void ParseParts(string uniqueKey, out string key, out Guid idType)
        {
            if (string.IsNullOrWhiteSpace(uniqueKey))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", "uniqueKey");
            }

            if (uniqueKey.Contains("_") == false)
            {
                throw new InvalidOperationException("The format of the uniqueKey is invalid and must contain an underscore, value: " + uniqueKey);
            }

            // Splitting at the last underscore lets the id itself contain underscores. Example:
            // "my_item__" plus a Guid gives "my_item_", trimmed to "my_item", and "_" plus the
            // Guid, trimmed to the Guid text.
            int lastUScore = uniqueKey.LastIndexOf('_');

            var parts = new[] { uniqueKey.Substring(0, lastUScore).TrimEnd('_'), uniqueKey.Substring(lastUScore).Trim('_') };

            Guid idTypeResult;
            if (Guid.TryParse(parts[1], out idTypeResult) == false)
            {
                throw new InvalidOperationException(
                    "The format of the uniqueKey is invalid, the 2nd part of the uniqueKey must parse into a valid GUID, value: " + parts[1]);
            }

            idType = idTypeResult;

            key = parts[0];
        }

        /// <summary>
        /// A comparer that can be used to compare ItemIds based on the Value and ProviderId but not the branch
        /// </summary>
        /// <remarks>
        /// Since we need to be able to support aliased ids, we need to differentiate this
        /// </remarks>
        public static IEqualityComparer<ItemIdentifier> IdComparer
        {
            get { return IdComparerInstance; }
        }

        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                if (value == null) throw new ArgumentNullException("value cannot be null");

                //we will also set the _hashedId if the idValue is currently empty or a default guid value since those will remain
                // statically equal no matter what our guid is, we cannot ignore that or else when we compare ids that are empty guids
                // it will also take into account the guid??? which doesn't make much sense but that is how it used to work.
                if (_id.IsNullOrWhiteSpace() || _id == Guid.Empty.ToString())
                {
                    // While the current id is blank or the empty-Guid text, the new value also
                    // becomes the hashed id.
                    _id = value;
                    _hashedId = _id;
                }
                else
                {
                    // An alias that differs from the current id, ignoring case, replaces _id only;
                    // _hashedId keeps the first id, so equality and hash codes do not change.
                    if (value.Equals(_id, StringComparison.OrdinalIgnoreCase) == false)
                    {
                        _id = value;
                    }
                }
            }
        }

        public Guid ProviderId
        {
            get
            {
                return _providerId;
            }
            set
            {
                // Guid.Empty counts as unset; once a provider is assigned, assigning the same Guid
                // again is accepted and any other value throws.
                if (_providerId == Guid.Empty)
                {
                    _providerId = value;
                }
                else
                {
                    if (value.Equals(_providerId) == false)
                    {
                        throw new InvalidOperationException("The Id cannot be changed once it is set");
                    }
                }
            }
        }

        public int CompareTo(ItemIdentifier other)
        {
            // Orders by the cached unique key with case-sensitive ordinal comparison, whereas
            // Equals ignores case, so ids that are equal apart from case still sort apart. other
            // must not be null.
            return string.Compare(UniqueKey(), other.UniqueKey(), StringComparison.Ordinal);
        }

        public override string ToString()
        {
            return UniqueKey();
        }

        internal string UniqueKey()
        {
            // Guid's default ToString gives the hyphenated form, which Guid.TryParse in ParseParts
            // reads back.
            return _uniqueKey ?? (_uniqueKey = Id + "_" + ProviderId);
        }

        public static bool IsNullOrEmpty(ItemIdentifier id)
        {
            if (id == null)
            {
                return true;
            }

            // Both parts must be blank; a provider with a blank id, or an id with an empty
            // provider, is not empty.
            return string.IsNullOrWhiteSpace(id.Id) && id.ProviderId == Guid.Empty;
        }
      
        public bool Equals(ItemIdentifier other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Only this instance's hashed id is checked; a null hashed id on other just compares
            // unequal.
            if (_hashedId == null)
            {
                throw new InvalidOperationException("The Id has not been set, it cannot be compared");
            }
            return string.Equals(_hashedId, other._hashedId, StringComparison.OrdinalIgnoreCase) && _providerId.Equals(other._providerId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            return obj is ItemIdentifier && Equals((ItemIdentifier)obj);
        }

        public override int GetHashCode()
        {
            // A blank id from the (id, providerId) constructor is adopted here as the hashed id;
            // an instance from the parameterless constructor has a null _id and throws.
            if (_hashedId == null)
            {
                if (_id == string.Empty)
                {
                    _hashedId = _id;
                }
                else
                {
                    throw new InvalidOperationException("The Id has not been set, it cannot be compared");
                }
            }
            // The case-insensitive string hash matches the case-insensitive comparison in Equals,
            // so ids differing only in case share a hash code.
            return (StringComparer.OrdinalIgnoreCase.GetHashCode(_hashedId) * 397) ^ _providerId.GetHashCode();
        }

        public static bool operator ==(ItemIdentifier left, ItemIdentifier right)
        {
            // The static object.Equals returns true for two nulls and false for one null before
            // calling the instance Equals.
            return Equals(left, right);
        }

        public static bool operator !=(ItemIdentifier left, ItemIdentifier right)
        {
            return Equals(left, right) == false;
        }

        private sealed class IdProviderIdEqualityComparer : IEqualityComparer<ItemIdentifier>
        {
            public bool Equals(ItemIdentifier x, ItemIdentifier y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }
                if (ReferenceEquals(x, null))
                {
                    return false;
                }
                if (ReferenceEquals(y, null))
                {
                    return false;
                }
                if (x.GetType() != y.GetType())
                {
                    return false;
                }
                // Unlike the instance Equals, this comparer throws when either side has no hashed
                // id, not only the first.
                if (x._hashedId == null)
                {
                    throw new InvalidOperationException("The x.Id has not been set, it cannot be compared");
                }
                if (y._hashedId == null)
                {
                    throw new InvalidOperationException("The y.Id has not been set, it cannot be compared");
                }
                return String.Equals(x._hashedId, y._hashedId, StringComparison.OrdinalIgnoreCase) && x._providerId.Equals(y._providerId);
            }

            public int GetHashCode(ItemIdentifier obj)
            {
                return obj.GetHashCode();
            }
        }
    }
}
