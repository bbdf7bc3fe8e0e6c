using System;

namespace Umbraco.Courier.Persistence.V6.NHibernate.EntityClasses
{
    /// <summary>
    /// see http://nhibernate.info/doc/howto/various/working-with-domain-driven-design-entities.html
    /// we should implement EqualityAndHashCodeProvider to create a kind of custom Guid comparison for entities
    /// As per doc on the link above. 
    /// 
    /// Same goes for the == and != ops overloads
    /// </summary>
    /// <typeparam name="T">The type.</typeparam>
    /// <typeparam name="TKey">The key type.</typeparam>
    public abstract class EqualityAndHashCodeProvider<T, TKey> where T : EqualityAndHashCodeProvider<T, TKey>
    {
        private int? _oldHashCode;
        private string _pkValInternal;

        protected abstract TKey PkValue { get; }

        public override bool Equals(object obj)
        {
            // A null or differently typed argument falls through to false below, so entities of
            // two mapped types never compare equal.
            var compareTo = obj as T;
            if (compareTo == null)
            {
                return false;
            }

            // The key counts as unset when it equals default(TKey): 0 for int, Guid.Empty for
            // Guid, and null for the Tuple keys.
            var compareToTkeyNull = object.Equals(compareTo.PkValue, default(TKey));
            var ownTkeyNull = object.Equals(PkValue, default(TKey));

            // Two unsaved entities are equal only when they are the same instance, so several new
            // rows can sit in one set together.
            if (compareToTkeyNull)
            {
                if (ownTkeyNull)
                {
                    return (object.ReferenceEquals(compareTo, this));
                }

            }

            // Compares type name plus key text, so an unsaved entity never equals a saved one, and
            // two saved ones match when their key texts match.
            return (compareTo.PKValueInternal.Equals(PKValueInternal));
        }

        // to ensure that hashcode doesn't change during the lifetime of the entity,
        // as required by the nhibernate documentation
        public override int GetHashCode()
        {
            if (_oldHashCode.HasValue)
            {
                return (_oldHashCode.Value);
            }

            var tkeyNull = object.Equals(PkValue, default(TKey));

            if (tkeyNull)
            {
                _oldHashCode = base.GetHashCode();
                return (_oldHashCode.Value);
            }

            // With a key set and nothing cached, the hash comes from the key text, e.g.
            // "CmsContent42", matching Equals.
            return PKValueInternal.GetHashCode();
        }

        private string PKValueInternal
        {
            get
            {
                // The key text is cached only once the key is set; while unset it is rebuilt on
                // each read so a later key is seen.
                return !PkValue.Equals(default(TKey)) ? _pkValInternal ?? (_pkValInternal = typeof(T).Name + PkValue) : typeof(T).Name + PkValue;
            }
        }

        /// <summary>
        /// Routes through object.Equals, so two nulls compare equal and a null on one side gives
        /// false without calling the override.
        /// </summary>
        public static bool operator ==(EqualityAndHashCodeProvider<T, TKey> x, EqualityAndHashCodeProvider<T, TKey> y)
        {
            return object.Equals(x, y);
        }

        public static bool operator !=(EqualityAndHashCodeProvider<T, TKey> x, EqualityAndHashCodeProvider<T, TKey> y)
        {
            return (!(x == y));
        }

    }
}
