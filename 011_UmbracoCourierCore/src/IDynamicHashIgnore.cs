/*
 * Internal contract that lets an object decide, one reflected property at a time, whether that
 * property is ignored for hashing.
 */
using System.Reflection;

namespace Umbraco.Courier.Core
{
    internal interface IDynamicHashIgnore
    {
        bool ShouldIgnoreHash(PropertyInfo property);
    }
}
