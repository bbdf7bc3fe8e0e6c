using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Umbraco.Courier.Persistence
{
    /// <summary>
    /// Member lookups are memoised per type and name. A lookup that found nothing is cached as null
    /// too, so a miss for a given key is permanent for the life of the process.
    /// </summary>
    internal static class UmbracoReflectionHelper
    {
        /// <summary>
        /// Caches PropertyInfo objects.
        /// </summary>
        /// <remarks>
        /// <para>This is used for fast static access.</para>
        /// </remarks>
        private static readonly ConcurrentDictionary<Tuple<Type, string>, PropertyInfo> PropertyInfoCache = new ConcurrentDictionary<Tuple<Type, string>, PropertyInfo>();

        /// <summary>
        /// Caches MethodInfo objects.
        /// </summary>
        /// <remarks>
        /// <para>This is used for fast static access.</para>
        /// </remarks>
        private static readonly ConcurrentDictionary<Tuple<Type, string>, MethodInfo> MethodInfoCache = new ConcurrentDictionary<Tuple<Type, string>, MethodInfo>();

        /// <summary>
        /// Caches FieldInfo objects.
        /// </summary>
        /// <remarks>
        /// <para>This is used for fast static access.</para>
        /// </remarks>
        private static readonly ConcurrentDictionary<Tuple<Type, string>, FieldInfo> FieldInfoCache = new ConcurrentDictionary<Tuple<Type, string>, FieldInfo>();

        #region Public Methods

        /// <summary>
        /// Gets the value of a static property on the specified type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="propertyName">Name of the static property.</param>
        /// <returns>The value.</returns>
        public static object GetStaticProperty(this Type type, string propertyName)
        {
            var m = GetPropertyInfo(type, propertyName);
            if (m == null)
            {
                // An instance property is also found by the lookup, but reading it with a null
                // target throws TargetException.
                throw new ArgumentOutOfRangeException("propertyName", string.Format("Couldn't find property {0} in type {1}", propertyName, type.FullName));
            }

            return m.GetValue(null, null);
        }

        /// <summary>
        /// Gets the value of a static property on the specified type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="propertyName">Name of the static property.</param>
        /// <param name="cacheKey">Unique string to identify caching for this value.</param>
        /// <param name="filter">Lambda to find the specific memberinfo when ambiguous results are returned</param>
        /// <returns>The value.</returns>
        public static object GetStaticProperty(this Type type, string propertyName, string cacheKey, Func<IEnumerable<PropertyInfo>, PropertyInfo> filter)
        {
            // Shares PropertyInfoCache with the two-argument overload under the key propertyName +
            // cacheKey. For example, "Ite" + "mX" and "It" + "emX" both give "ItemX" and resolve
            // to the same cached entry.
            var m = GetPropertyInfo(type, propertyName, cacheKey, filter);
            if (m == null)
            {
                throw new ArgumentOutOfRangeException("propertyName", string.Format("Couldn't find property {0} in type {1}", propertyName, type.FullName));
            }

            return m.GetValue(null, null);
        }

        /// <summary>
        /// Calls a static method.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="methodName">The method name.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>The return value.</returns>
        public static object CallStaticMethod(this Type type, string methodName, params object[] parameters)
        {
            // Throws AmbiguousMatchException if the name is overloaded, because no filter is
            // given. Use the cacheKey/filter overload for overloaded names.
            var m = GetMethodInfo(type, methodName);

            if (m == null)
            {
                throw new ArgumentOutOfRangeException("methodName", string.Format("Couldn't find method {0} in type {1}", methodName, type.FullName));
            }

            // The arguments must match the resolved method's parameters. Failures inside the
            // method come back wrapped in TargetInvocationException.
            return m.Invoke(null, parameters);
        }

        /// <summary>
        /// Calls a static method.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="methodName">The method name.</param>
        /// <param name="cacheKey">Unique string to identify caching for this value.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="filter">Lambda to find the specific memberinfo when ambiguous results are returned</param>
        /// <returns>The return value.</returns>
        public static object CallStaticMethod(this Type type, string methodName, string cacheKey, Func<IEnumerable<MethodInfo>, MethodInfo> filter, params object[] parameters)
        {
            var m = GetMethodInfo(type, methodName, cacheKey, filter);

            if (m == null)
            {
                throw new ArgumentOutOfRangeException("methodName", string.Format("Couldn't find method {0} in type {1}", methodName, type.FullName));
            }

            return m.Invoke(null, parameters);
        }

        /// <summary>
        /// Calls a static method using a generic type passed in as the Type argument.
        /// </summary>
        /// <param name="obj">The object to call the method on.</param>
        /// <param name="genericType">The generic type argument passed into the method.</param>
        /// <param name="methodName">The method name.</param>
        /// <param name="cacheKey">Unique string to identify caching for this value.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="filter">Lambda to find the specific memberinfo when ambiguous results are returned</param>
        /// <returns>The return value.</returns>
        public static object CallGenericMethod(this object obj, string methodName, Type genericType, string cacheKey, Func<IEnumerable<MethodInfo>, MethodInfo> filter, params object[] parameters)
        {
            // The lookup runs against the runtime type of obj, not a declared type, so a subclass
            // and its base each get their own cache entry.
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            var type = obj.GetType();

            var method = GetMethodInfo(type, methodName, cacheKey, filter);

            if (method == null)
            {
                throw new ArgumentOutOfRangeException("methodName", string.Format("Couldn't find method {0} in type {1}", methodName, type.FullName));
            }

            // When genericType is null, the object's own runtime type is used as the type
            // argument.
            var genericMethod = method.MakeGenericMethod(new[] { genericType ?? type });

            return genericMethod.Invoke(obj, parameters);
        }

        /// <summary>
        /// Calls an object method.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="methodName">The method name.</param>
        /// <param name="result">The result of the method call.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>True if the method could be found and the method was called.</returns>
        public static bool TryCallMethod(this object obj, string methodName, out object result, params object[] parameters)
        {
            // Only a missing method gives false. Ambiguous names and exceptions thrown by the
            // invoked method still propagate.
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            var type = obj.GetType();

            var method = GetMethodInfo(type, methodName);

            if (method == null)
            {
                result = null;
                return false;
            }

            result = method.Invoke(obj, parameters);
            return true;
        }

        /// <summary>
        /// Calls an object method.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="methodName">The method name.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>The return value.</returns>
        public static object CallMethod(this object obj, string methodName, params object[] parameters)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            var type = obj.GetType();

            var method = GetMethodInfo(type, methodName);

            if (method == null)
            {
                throw new ArgumentOutOfRangeException("methodName", string.Format("Couldn't find method {0} in type {1}", methodName, type.FullName));
            }

            return method.Invoke(obj, parameters);
        }

        /// <summary>
        /// Calls an object method.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="methodName">The method name.</param>
        /// <param name="cacheKey">Unique string to identify caching for this value.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="filter">Lambda to find the specific memberinfo when ambiguous results are returned</param>
        /// <returns>The return value.</returns>
        public static object CallMethod(this object obj, string methodName, string cacheKey, Func<IEnumerable<MethodInfo>, MethodInfo> filter, params object[] parameters)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            var type = obj.GetType();

            var method = GetMethodInfo(type, methodName, cacheKey, filter);

            if (method == null)
            {
                throw new ArgumentOutOfRangeException("methodName", string.Format("Couldn't find method {0} in type {1}", methodName, type.FullName));
            }

            return method.Invoke(obj, parameters);
        }


        #region Getting PropertyInfo

        /// <summary>
        /// Caller names that differ in letter case map to separate entries, because the name match
        /// is case-sensitive.
        /// </summary>
        private static MethodInfo GetMethodInfo(Type type, string methodName)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (string.IsNullOrWhiteSpace(methodName))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", "methodName");
            }

            // The search walks from the given type up through its base types, stopping at the
            // first match or once past the root type. Under contention the factory may run more
            // than once, but only one result is stored.
            return MethodInfoCache.GetOrAdd(new Tuple<Type, string>(type, methodName), tuple =>
            {
                // Search public, nonpublic, static, and instance methods, walking up the base types
                MethodInfo method = null;
                do
                {
                    // Strict match on methodname, must have public or nonpublic modifier specified
                    // http://msdn.microsoft.com/en-us/library/wa3wzt97(v=vs.110).aspx
                    method = type.GetMethod(
                        methodName,
                        BindingFlags.Public
                        | BindingFlags.NonPublic
                        | BindingFlags.Instance
                        | BindingFlags.Static);

                    // A private member of a base type is found only at that level, so this step is
                    // what reaches private members further up the chain.
                    type = type.BaseType;
                } while (method == null && type != null);

                return method;
            });
        }

        /// <summary>
        /// cacheKey must be non-blank. It keeps filtered results apart from the unfiltered cache
        /// entry for the same name.
        /// </summary>
        private static MethodInfo GetMethodInfo(Type type, string methodName, string cacheKey, Func<IEnumerable<MethodInfo>, MethodInfo> filter)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (string.IsNullOrWhiteSpace(methodName))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", "methodName");
            }

            if (string.IsNullOrWhiteSpace(cacheKey))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", "cacheKey");
            }

            return MethodInfoCache.GetOrAdd(new Tuple<Type, string>(type, methodName + cacheKey), tuple =>
            {
                // Search public, nonpublic, static, and instance methods, walking up the base types
                MethodInfo method = null;
                do
                {
                    try
                    {
                        // Strict match on methodname, must have public or nonpublic modifier specified
                        // http://msdn.microsoft.com/en-us/library/wa3wzt97(v=vs.110).aspx
                        method = type.GetMethod(
                            methodName,
                            BindingFlags.Public
                            | BindingFlags.NonPublic
                            | BindingFlags.Instance
                            | BindingFlags.Static);
                    }

                    catch (AmbiguousMatchException)
                    {
                        // With no filter, ambiguity is rethrown and nothing is cached for the key,
                        // so a later call retries the lookup.
                        if (filter == null)
                        {
                            throw;
                        }
                        // Strict match on methodname, must have public or nonpublic modifier specified
                        // http://msdn.microsoft.com/en-us/library/wa3wzt97(v=vs.110).aspx
                        var multiMethods = type.GetMethods(
                            BindingFlags.Public
                            | BindingFlags.NonPublic
                            | BindingFlags.Instance
                            | BindingFlags.Static);
                        // The filter sees every member of this name visible from the current
                        // level. If the filter returns null, the search moves on to the base type.
                        method = filter(multiMethods.Where(x => x.Name == methodName));
                    }

                    type = type.BaseType;
                } while (method == null && type != null);

                return method;
            });
        }


        /// <summary>
        /// Same search and caching rules as GetMethodInfo, applied to fields.
        /// </summary>
        private static FieldInfo GetFieldInfo(Type type, string propertyName)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", "propertyName");
            }

            return FieldInfoCache.GetOrAdd(new Tuple<Type, string>(type, propertyName), tuple =>
            {
                // Search public, nonpublic, static, and instance fields, walking up the base types
                FieldInfo field = null;
                do
                {
                    // Strict match on fieldname, must have public or nonpublic modifier specified
                    // http://msdn.microsoft.com/en-us/library/6ak2s141(v=vs.110).aspx
                    field = type.GetField(
                        propertyName,
                        BindingFlags.Public
                        | BindingFlags.NonPublic
                        | BindingFlags.Instance
                        | BindingFlags.Static);

                    type = type.BaseType;
                } while (field == null && type != null);

                return field;
            });
        }

        /// <summary>
        /// The key is propertyName + cacheKey, shared with FieldInfoCache. The same concatenation
        /// collisions apply as for properties.
        /// </summary>
        private static FieldInfo GetFieldInfo(Type type, string propertyName, string cacheKey, Func<IEnumerable<FieldInfo>, FieldInfo> filter)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", "propertyName");
            }

            if (string.IsNullOrWhiteSpace(cacheKey))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", "cacheKey");
            }

            return FieldInfoCache.GetOrAdd(new Tuple<Type, string>(type, propertyName + cacheKey), tuple =>
            {
                // Search public, nonpublic, static, and instance fields, walking up the base types
                FieldInfo field = null;
                do
                {
                    try
                    {
                        // Strict match on fieldname, must have public or nonpublic modifier specified
                        // http://msdn.microsoft.com/en-us/library/6ak2s141(v=vs.110).aspx
                        field = type.GetField(
                            propertyName,
                            BindingFlags.Public
                            | BindingFlags.NonPublic
                            | BindingFlags.Instance
                            | BindingFlags.Static);
                    }

                    catch (AmbiguousMatchException)
                    {
                        if (filter == null)
                        {
                            throw;
                        }
                        // Strict match on fieldname, must have public or nonpublic modifier specified
                        // http://msdn.microsoft.com/en-us/library/6ak2s141(v=vs.110).aspx
                        var multiFields = type.GetFields(
                            BindingFlags.Public
                            | BindingFlags.NonPublic
                            | BindingFlags.Instance
                            | BindingFlags.Static);
                        // If the filter returns null, the search continues at the base type.
                        field = filter(multiFields.Where(x => x.Name == propertyName));
                    }

                    type = type.BaseType;
                } while (field == null && type != null);

                return field;
            });
        }


        /// <summary>
        /// Same search and caching rules as GetMethodInfo, applied to properties. An indexer named
        /// Item would also match here.
        /// </summary>
        private static PropertyInfo GetPropertyInfo(Type type, string propertyName)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", "propertyName");
            }

            return PropertyInfoCache.GetOrAdd(new Tuple<Type, string>(type, propertyName), tuple =>
            {
                // Search public, nonpublic, static, and instance properties, walking up the base types
                PropertyInfo property = null;
                do
                {
                    // Strict match on propertyname, must have public or nonpublic modifier specified
                    // http://msdn.microsoft.com/en-gb/library/system.type.getproperty(v=vs.110).aspx
                    property = type.GetProperty(
                        propertyName,
                        BindingFlags.Public
                        | BindingFlags.NonPublic
                        | BindingFlags.Instance
                        | BindingFlags.Static);

                    type = type.BaseType;
                } while (property == null && type != null);

                return property;
            });
        }

        /// <summary>
        /// Filtered results are cached under propertyName + cacheKey, apart from the plain-name
        /// entry.
        /// </summary>
        private static PropertyInfo GetPropertyInfo(Type type, string propertyName, string cacheKey, Func<IEnumerable<PropertyInfo>, PropertyInfo> filter)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", "propertyName");
            }

            if (string.IsNullOrWhiteSpace(cacheKey))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", "cacheKey");
            }

            return PropertyInfoCache.GetOrAdd(new Tuple<Type, string>(type, propertyName + cacheKey), tuple =>
            {
                // Search public, nonpublic, static, and instance properties, walking up the base types
                PropertyInfo property = null;
                do
                {
                    try
                    {
                        // Strict match on propertyname, must have public or nonpublic modifier specified
                        // http://msdn.microsoft.com/en-gb/library/system.type.getproperty(v=vs.110).aspx
                        property = type.GetProperty(
                            propertyName,
                            BindingFlags.Public
                            | BindingFlags.NonPublic
                            | BindingFlags.Instance
                            | BindingFlags.Static);
                    }
                    catch (AmbiguousMatchException)
                    {
                        if (filter == null)
                        {
                            throw;
                        }
                        // Strict match on propertyname, must have public or nonpublic modifier specified
                        // http://msdn.microsoft.com/en-gb/library/system.type.getproperty(v=vs.110).aspx
                        var multiProperties = type.GetProperties(
                            BindingFlags.Public
                            | BindingFlags.NonPublic
                            | BindingFlags.Instance
                            | BindingFlags.Static);
                        // If the filter returns null, the search continues at the base type.
                        property = filter(multiProperties.Where(x => x.Name == propertyName));
                    }

                    type = type.BaseType;
                } while (property == null && type != null);

                return property;
            });
        }

        #endregion

        #region Getting

        /// <summary>
        /// Gets the value of an instance property on the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>The value.</returns>
        public static object GetPropertyValue(this object obj, string propertyName)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            var type = obj.GetType();

            var property = GetPropertyInfo(type, propertyName);

            if (property == null)
            {
                throw new ArgumentOutOfRangeException("propertyName", string.Format("Couldn't find property {0} in type {1}", propertyName, type.FullName));
            }

            // A static property is also read here, because GetValue ignores the target for static
            // members.
            return property.GetValue(obj, null);
        }

        /// <summary>
        /// Gets the value of an instance field on the underlying target of the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>The value.</returns>
        public static object GetFieldValue(this object obj, string propertyName)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            var type = obj.GetType();

            var field = GetFieldInfo(type, propertyName);

            if (field == null)
            {
                throw new ArgumentOutOfRangeException("propertyName", string.Format("Couldn't find field {0} in type {1}", propertyName, type.FullName));
            }

            // Works for static fields too, since the target is ignored for those.
            return field.GetValue(obj);
        }



        /// <summary>
        /// Sets the value of an instance property on the underlying target of the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="val">The value.</param>
        public static void SetPropertyValue(this object obj, string propertyName, object val)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            var type = obj.GetType();

            var property = GetPropertyInfo(type, propertyName);

            if (property == null)
            {
                throw new ArgumentOutOfRangeException("propertyName", string.Format("Couldn't find property {0} in type {1}", propertyName, type.FullName));
            }
            // Throws ArgumentException if the property has no setter at all. A value of the wrong
            // type also throws ArgumentException.
            property.SetValue(obj, val, null);
        }

        #endregion


        public static Type GetType(string assemblyName, string typeName)
        {
            if (string.IsNullOrWhiteSpace(assemblyName))
            {
                throw new ArgumentNullException("assemblyName");
            }

            if (string.IsNullOrWhiteSpace(typeName))
            {
                throw new ArgumentNullException("typeName");
            }

            // Assembly.Load throws FileNotFoundException for an unknown assembly instead of
            // returning null, so the null check below does not catch that case.
            var assembly = Assembly.Load(assemblyName);
            if (assembly == null)
            {
                throw new ArgumentOutOfRangeException("typeName", string.Format("Could not find assembly {0}", assemblyName));
            }

            // This is a case-sensitive lookup by full name within that assembly only.
            var type = assembly.GetType(typeName);
            if (type == null)
            {
                throw new ArgumentOutOfRangeException("typeName", string.Format("Couldn't find type {0} in assembly", typeName));
            }

            return type;
        }

        public static object CreateInstance(Type type, params object[] parameters)
        {
            // Only public constructors are matched against the runtime types of the arguments. A
            // null argument can make the match ambiguous.
            return Activator.CreateInstance(type, parameters);
        }

        #endregion
    }
}
