using System;
using System.Collections.Generic;
using Umbraco.Courier.Persistence;

namespace Umbraco.Courier.Core.Helpers
{
    /// <summary>
    /// Finds the concrete types of the site's assemblies (bin/) that derive from T, through the
    /// host's type scanner.
    /// </summary>
    public static class TypeFinder
    {
        public static IEnumerable<Type> FindClassesOfType<T>()
        {
            return TypeFinderProxy.FindClassesOfType<T>();
        }
    }
}
