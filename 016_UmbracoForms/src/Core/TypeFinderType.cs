/*
 * Abstract base for the type finder that ProviderManager builds from configuration; subclasses
 * decide how the classes of type T are found.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Provider;
using System.Web.Hosting;
using Umbraco.Forms.Core.Attributes;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Interfaces;

namespace Umbraco.Forms.Core
{
    public abstract class TypeFinderType : ITypeFinderProviderType
    {
        public abstract List<Type> FindClassesOfType<T>();
    }
}
