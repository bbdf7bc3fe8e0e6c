/*
 * Lazily creates one T for each closed generic type. The nested class's static constructor runs
 * when Instance is first read, and it builds reference types with new T() and value types as
 * default(T). The private constructor prevents instances of Singleton itself.
 */
using System;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// A lazily created singleton implementation.
    /// http://msdn.microsoft.com/en-us/library/ff650316.aspx
    /// </summary>
    [Obsolete("Do not use this class, it has threading issues")]
    public sealed class Singleton<T> where T : new()
    {
        Singleton() { }

        public static T Instance { get { return Nested.instance; } }

        class Nested
        {

           // ReSharper disable once StaticFieldInGenericType
            internal static readonly T instance;
            
            static Nested()
            {
                instance = typeof(T).IsValueType ? default(T) : new T();
            }
        }
    }
}
