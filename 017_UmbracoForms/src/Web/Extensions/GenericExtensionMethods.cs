/*
 * Checks a sequence for duplicates: HashSet.Add returns false on a repeat, so All stops there and
 * returns false, while an empty sequence gives true.
 */
using System.Collections.Generic;
using System.Linq;

namespace Umbraco.Forms.Web.Extensions
{
    public static class GenericExtensionMethods
    {
        public static bool ContainsUniqueItems<T>(this IEnumerable<T> values)
        {
            var encountered = new HashSet<T>();
            return values.All(item => encountered.Add(item));
        }
    }
}
