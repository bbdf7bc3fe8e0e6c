/*
 * Adapts Umbraco's core type scanning to the forms ITypeFinder interface by returning the classes
 * it finds for T.
 */
using System;
using System.Collections.Generic;

using Umbraco.Core;
using Umbraco.Forms.Core.Interfaces;

namespace Umbraco.Forms.Core.Providers.V7
{
    public class TypeFinder: ITypeFinder
    {
        public IEnumerable<Type> FindClassesOfType<T>()
        {
            return Umbraco.Core.TypeFinder.FindClassesOfType<T>();
        }
    }
}
