namespace Umbraco.Courier.Core
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.Caching;

    using Umbraco.Courier.Core.Attributes;
    using Umbraco.Courier.Core.Diagnostics;

    /// <summary>
    /// Forms the base class for all Courier providers
    /// </summary>
    public abstract class ProviderBase
    {
        /// <summary>
        /// Field for the execution context, this is private so that we can set the activity hooks onto it
        /// but still control getting / setting it
        /// </summary>
        private ExecutionContext _executionContext;

        /// <summary>
        /// Gets or sets ExecutionContext.
        /// Each get signals activity on the execution context when one is set.
        /// </summary>
        public virtual ExecutionContext ExecutionContext
        {
            get
            {
                // With no context set, null is returned and no activity is signalled.
                if (this._executionContext == null)
                {
                    return null;
                }

                // Every read signals activity, so code reading this property repeatedly signals
                // once per read; the setter never signals.
                this._executionContext.OnContextActivity();
                return this._executionContext;
            }

            set
            {
                this._executionContext = value;
            }
        }

        /// <summary>
        /// Gets or sets Description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets Id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets Index.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Loads settings into this class
        /// </summary>
        /// <param name="settings">Dictionary of settings keyed by property name</param>
        public void LoadSettings(Dictionary<string, string> settings)
        {
            // A null settings dictionary throws here.
            foreach (var key in settings.Keys)
            {
                // Each key must name a settable property on the runtime type that can take a
                // string value, otherwise this throws and settings applied so far stay in place.
                this.GetType().InvokeMember(key, BindingFlags.SetProperty, null, this, new object[] { settings[key] });
            }
        }

        /// <summary>
        /// Gets a list of settings from the properties of this provider
        /// that have an attribute of Setting
        /// </summary>
        /// <returns>Dictionary of Setting Attributes</returns>
        public virtual Dictionary<string, Setting> Settings()
        {
            var list = new Dictionary<string, Setting>();
            foreach (PropertyInfo prop in this.GetType().GetProperties())
            {
                // Only Setting attributes count; other attributes ([XmlIgnore]) threw.
                object[] attributes = prop.GetCustomAttributes(typeof(Setting), true);
                if (attributes.Length > 0)
                {
                    // Only the first attribute is used and it must be a Setting; any other first
                    // attribute throws InvalidCastException, and a repeated property name throws
                    // on Add.
                    list.Add(prop.Name, (Setting)attributes[0]);
                }
            }

            return list;
        }

        /// <summary>
        /// Application start hook.
        /// </summary>
        [Obsolete("DO NOT USE, This never gets called")]
        public virtual void onAppStart()
        {
        }
    }
}
