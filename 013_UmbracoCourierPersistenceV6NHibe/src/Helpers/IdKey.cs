/*
 * An immutable value that pairs an int id with a Guid. Equality and hashing use both parts, so it
 * can serve as a dictionary or set key.
 */
using System;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Helpers
{
    internal struct IdKey
    {
        private readonly int _id;
        private readonly Guid _guid;

        public IdKey(int id, Guid guid)
        {
            _id = id;
            _guid = guid;
        }

        public Guid Guid { get { return _guid; } }

        public int Id { get { return _id; } }

        public bool Equals(IdKey other)
        {
            return _id == other._id && _guid.Equals(other._guid);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is IdKey && Equals((IdKey)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets id * 397 wrap instead of throwing in a checked build. For
                // example, id 10,000,000 gives a product past int.MaxValue.
                return (_id * 397) ^ _guid.GetHashCode();
            }
        }
    }
}
