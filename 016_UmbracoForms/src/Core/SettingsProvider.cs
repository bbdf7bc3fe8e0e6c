/*
 * Provides the reflection helpers that provider base classes call for their Settings lists and
 * their LoadSettings; Load reuses Of to decide which properties it may set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Umbraco.Forms.Core.Attributes;

namespace Umbraco.Forms.Core
{
    /// <summary>Settings of a provider: its properties marked [Setting], loaded from stored key/value texts.</summary>
    internal static class ProviderSettings
    {
        public static Dictionary<string, Setting> Of(object provider)
        {
            var settings = new Dictionary<string, Setting>();
            foreach (var prop in provider.GetType().GetProperties())
            {
                // Inherited attributes count too, and only the first Setting attribute on a
                // property is kept.
                var attr = prop.GetCustomAttributes(typeof(Setting), true).Cast<Setting>().FirstOrDefault();
                if (attr != null) settings.Add(prop.Name, attr);
            }
            return settings;
        }

        /// <summary>Sets each [Setting] property that has a stored value (converted from text).</summary>
        public static void Load(object provider, IDictionary<string, string> values)
        {
            if (values == null) return;
            foreach (var name in Of(provider).Keys)
            {
                string value;
                // Names absent from the stored values leave the property unchanged.
                if (!values.TryGetValue(name, out value)) continue;
                var prop = provider.GetType().GetProperty(name);
                // Text is converted with the invariant culture, so "3" becomes 3 for an int and
                // "True" becomes true for a bool; text that cannot convert throws, and read-only
                // properties are skipped.
                if (prop.CanWrite)
                    prop.SetValue(provider, prop.PropertyType == typeof(string) ? value : Convert.ChangeType(value, prop.PropertyType, System.Globalization.CultureInfo.InvariantCulture), null);
            }
        }
    }
}
