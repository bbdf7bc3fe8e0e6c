/*
 * Passes class discovery for T straight to Umbraco's TypeFinder and returns its result as is.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Umbraco.Core;

namespace Umbraco.Courier.Persistence
{
    internal static class TypeFinderProxy
    {
        public static IEnumerable<Type> FindClassesOfType<T>()
        {
            return TypeFinder.FindClassesOfType<T>();
        }
    }
}
