/*
 * Builds a text fingerprint of an object graph by writing its values to a TextWriter, and the
 * caller turns that text into a checksum. AppendHashFromClass walks public properties in name
 * order, leaving out those a HashIgnoreAttribute rejects, and hands each non-null value to
 * AppendPropertyHash. AppendPropertyHash then picks a path by type: strings become a checksum,
 * simple values are formatted, byte arrays are written as digits, enumerables are walked item by
 * item, and other classes recurse through AppendHashFromClass. The obsolete Gethash* methods run
 * the matching Append* method into a StringBuilder and return the text.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.IO;
using System.Reflection;
using Umbraco.Courier.Core.Common.Extensions;

namespace Umbraco.Courier.Core.Helpers
{
    public class Hasher
    {
        /// <summary>
        /// When true, property lists come from the static cache shared by every instance. The
        /// public ctor turns it on, and the internal ctor can turn it off.
        /// </summary>
        private readonly bool _useCache;

        public Hasher() : this(true)
        {
        }

        internal Hasher(bool useCache)
        {
            _useCache = useCache;
        }

        /// <summary>
        /// Keyed by runtime type, it holds the already filtered and name-sorted property arrays, so
        /// reflection and attribute checks run once per type.
        /// </summary>
        private static readonly ConcurrentDictionary<System.Type, PropertyInfo[]> OrderedPropertiesCache = new ConcurrentDictionary<System.Type, PropertyInfo[]>();
        
        public void AppendHashFromCollection (TextWriter writer, IEnumerable obj )
        {
            // Items are written in enumeration order, so reordering a collection changes the
            // output.
            foreach (var item in obj) {
                AppendPropertyHash(writer, item);
            }
        }

        public void AppendHashFromValue(TextWriter writer, object obj)
        {
            // The "s" pattern is culture-invariant, so DateTime output does not depend on the
            // writer's format provider.
            if (obj is System.DateTime)
            {
                writer.Write(((System.DateTime) obj).ToString("s"));
            }
            else if (obj != null)
            {
                // Formattable values such as numbers use the writer's FormatProvider, so the
                // writer's culture affects the text.
                var formattedString = obj is System.IFormattable
                    ? ((System.IFormattable) obj).ToString(null, writer.FormatProvider)
                    : obj.ToString();

                // Blank or null values write nothing, not even the separator.
                if (string.IsNullOrWhiteSpace(formattedString))
                {
                    return;
                }

                writer.Write(formattedString);
            }
            else
            {
                return;
            }

            // Each written value is closed by a separator, so the int 42 writes "42|".
            writer.Write("|");
        }

        public void AppendHashFromResourceCollection (TextWriter writer, ResourceCollection resources )
        {
            // Resources are sorted by ExtractToPath, so their order in the collection does not
            // change the output. Each resource's own hash is written with no separator.
            foreach (var r in resources.OrderBy(x => x.ExtractToPath)) {
                writer.Write(r.GetHash());
            }
        }

        public void AppendHashFromClass(TextWriter writer, object obj)
        {
            var type = obj.GetType();
            // Value types write nothing here. Struct-typed properties reach AppendHashFromValue
            // through AppendPropertyHash instead.
            if (!type.IsClass) {
                return;
            }

            // Sorting by name makes the output independent of the order in which reflection
            // returns properties.
            var props = _useCache
                ? OrderedPropertiesCache.GetOrAdd(type, t => t.GetProperties().Where(IncludeInHash).OrderBy(x => x.Name).ToArray())
                : type.GetProperties().Where(IncludeInHash).OrderBy(x => x.Name).ToArray();

            foreach ( var prop in props) {
                var val = prop.GetValue(obj, null);
                // Null properties are skipped, name included. A set property is framed as "Name:"
                // plus its value text plus ";".
                if (val != null) {
                    writer.Write(prop.Name);
                    writer.Write(":");
                    AppendPropertyHash(writer, val);
                    writer.Write(";");
                }
            }
        } 

        [System.Obsolete("Use AppendHashFromCollection instead")]
        public string GethashFromCollection( IEnumerable obj )
        {
            var sb = new System.Text.StringBuilder();
            using (var writer = new StringWriter(sb))
            {
                AppendHashFromCollection(writer, obj);
            }
            return sb.ToString();
        }

        [System.Obsolete("Use AppendHashFromValue instead")]
        public string GethashFromValue(object obj)
        {
            var sb = new System.Text.StringBuilder();
            using (var writer = new StringWriter(sb))
            {
                AppendHashFromValue(writer, obj);
            }
            return sb.ToString();
        }

        [System.Obsolete("Use AppendHashFromResourceCollection instead")]
        public string GethashFromResourceCollection (ResourceCollection resources )
        {
            var sb = new System.Text.StringBuilder();
            using (var writer = new StringWriter(sb))
            {
                AppendHashFromResourceCollection(writer, resources);
            }
            return sb.ToString();
        }

        [System.Obsolete("Use AppendHashFromClass instead")]
        public string GethashFromClass(object obj)
        {
            var sb = new System.Text.StringBuilder();
            using(var writer = new StringWriter(sb))
            {
                AppendHashFromClass(writer, obj);
            }
            return sb.ToString();
        }

        #region private methods

        private void AppendPropertyHash(TextWriter writer, object obj)
        {
            var type = obj.GetType();
            // Strings are handled before the simple-type check. A whitespace-only string writes
            // nothing, any other string writes its checksum rather than its text, and no "|"
            // follows either.
            if (obj is string)
            {
                var str = (string) obj;
                if (str.IsNullOrWhiteSpace()) return;
                writer.Write(IO.CheckSumFromString(str, true));

                return;
            }

            // Covers primitives, DateTime, decimal and Guid, including their nullable forms.
            if (IsSimpleType(type))
            {
                AppendHashFromValue(writer, obj);
                return;
            }

            var bytes = obj as byte[];
            if (bytes != null)
            {
                // The bytes are written as decimal numbers joined with no delimiter, so { 1, 23 }
                // writes "123|".
                var str = string.Join("", bytes);
                writer.Write(str);
                writer.Write("|");
                return;
            }

            // Strings and byte arrays are also enumerable, which is why they are checked first.
            if (IsIEnumerable(type) || IsIList(type))
            {
                AppendHashFromCollection(writer, (IEnumerable) obj);
            }
            else if (type.IsClass)
            {
                AppendHashFromClass(writer, obj);
            }
            else
            {
                // What is left here is non-class types other than the simple ones, such as enums
                // and structs, and these are formatted as single values.
                AppendHashFromValue(writer, obj);
            }
        }

        /// <summary>
        /// Determines if the property can be included in the hash
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private bool IncludeInHash(PropertyInfo p)
        {
            // The true argument includes inherited attributes. A property is excluded only when an
            // attribute of exactly type HashIgnoreAttribute returns true from ShouldIgnoreHash for
            // it.
            var customAttributes = p.GetCustomAttributes(true);
            var ignoreAttributes = customAttributes.Where(
                x =>
                {
                    var type = x.GetType();
                    if (type != typeof(HashIgnoreAttribute)) return false;

                    var attribute = ((HashIgnoreAttribute)x);
                    return attribute.ShouldIgnoreHash(p);
                });

            return !ignoreAttributes.Any();
        }

        private bool IsSimpleType(System.Type t)
        {
            // Nullable<T> is unwrapped so that the underlying type decides.
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(System.Nullable<>)))
            {
                // nullable type, check if the nested type is simple.
                t = System.Nullable.GetUnderlyingType(t);
            }
            return t.IsPrimitive || t == typeof(System.DateTime) || t == typeof(decimal) || t == typeof(string) || t == typeof(System.Guid);
        }

        private bool IsIEnumerable(System.Type t)
        {
            return typeof(IEnumerable).IsAssignableFrom(t);
        }

        private bool IsIList(System.Type t)
        {
            return typeof (IList).IsAssignableFrom(t);
        }

        #endregion
    }
}
