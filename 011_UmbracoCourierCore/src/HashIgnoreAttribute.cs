using System;
using System.Reflection;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// Specifies that a property should be ignored if it's equivalent to its default value 
    /// when getting item hashes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class HashIgnoreAttribute : Attribute
    {
        /// <summary>
        /// Stays null for the public constructor, which makes ShouldIgnoreHash always return true.
        /// </summary>
        private readonly IDynamicHashIgnore _dynamicIgnoreCallback;

        /// <summary>
        /// Initializes a new instance of the <see cref="HashIgnoreAttribute" /> class.
        /// </summary>
        public HashIgnoreAttribute()
        {
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HashIgnoreAttribute" /> class.
        /// </summary>
        internal HashIgnoreAttribute(Type dynamicIgnoreCallback)
        {
            // The callback type must implement IDynamicHashIgnore and have a public parameterless
            // constructor, or Activator.CreateInstance throws.
            if(!typeof(IDynamicHashIgnore).IsAssignableFrom(dynamicIgnoreCallback))
            {
                throw new ArgumentException("The Type is not of type " + typeof(IDynamicHashIgnore));
            }

            _dynamicIgnoreCallback = (IDynamicHashIgnore)Activator.CreateInstance(dynamicIgnoreCallback);
        }

        /// <summary>
        /// Determins whether the hash value of a property should be ignored if the value
        /// is equivaleant to the property's default value
        /// </summary>
        /// 
        /// <param name="property">The property being hashed.</param>
        /// 
        /// <returns>
        /// True if the hash calculation should ignore this property, otherwise false.
        /// </returns>
        public bool ShouldIgnoreHash(PropertyInfo property)
        {
            // With no callback the property is always ignored; otherwise the callback decides for
            // each property.
            return _dynamicIgnoreCallback == null || _dynamicIgnoreCallback.ShouldIgnoreHash(property);
        }
    } 
}
