/*
 * Delegates lookups of classes of type T to Umbraco's BusinessLogic TypeFinder.
 */
using System;
using System.Collections.Generic;
using Umbraco.Forms.Core.Interfaces;

namespace Umbraco.Forms.Core.Providers.V6
{
    public class TypeFinder : ITypeFinder
    {
        public IEnumerable<Type> FindClassesOfType<T>()
        {
            // Every lookup passes the flag as true, and callers cannot change it.
            return umbraco.BusinessLogic.Utils.TypeFinder.FindClassesOfType<T>(true);
        }
    }
}
