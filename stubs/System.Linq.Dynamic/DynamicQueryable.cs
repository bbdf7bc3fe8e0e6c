// Stand-in for the old System.Linq.Dynamic sample library, which no registry serves; not that library.
// It forwards the calls the parts make to System.Linq.Dynamic.Core (NuGet).
using System.Linq.Dynamic.Core;

namespace System.Linq.Dynamic
{
    public static class DynamicQueryable
    {
        public static IQueryable<T> Where<T>(this IQueryable<T> source, string predicate, params object[] values)
        {
            return DynamicQueryableExtensions.Where(source, predicate, values);
        }

        public static IQueryable<T> OrderBy<T>(this IQueryable<T> source, string ordering, params object[] values)
        {
            return DynamicQueryableExtensions.OrderBy(source, ordering, values);
        }
    }
}
