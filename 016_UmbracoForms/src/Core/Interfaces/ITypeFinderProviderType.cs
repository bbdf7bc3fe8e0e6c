/*
 * Contract for discovering the classes that are of a given type T.
 */
using System;
using System.Collections.Generic;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.Core.Interfaces
{
    public interface ITypeFinderProviderType
    {
        List<Type> FindClassesOfType<T>();
    }
}
