/*
 * Collects the types matching T that the framework's TypeFinder finds, limited by the
 * AssemblyContainsContourProvidersAttribute marker, across local assemblies filtered with the core
 * library assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using Umbraco.Framework;
using Umbraco.Forms.Core.Attributes;

namespace Umbraco.Forms.MVC
{
    public class TypeFinderProvider : Umbraco.Forms.Core.TypeFinderType
    {
        public override List<Type> FindClassesOfType<T>()
        {
            Assembly[] types = new Assembly[] {
                typeof(Guid).Assembly,
            };
            var finder = new TypeFinder();

            // The result is copied into a new List, so callers can change it without touching the
            // finder.
            return finder.FindClassesOfType<T, AssemblyContainsContourProvidersAttribute>(TypeFinder.GetFilteredLocalAssemblies(types, null)).ToList();
        }
    }
}
