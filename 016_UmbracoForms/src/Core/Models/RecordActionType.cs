using System.Collections.Generic;
using System.Runtime.Serialization;
using Umbraco.Forms.Core.Attributes;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Interfaces;
using Umbraco.Forms.Core.Providers;

namespace Umbraco.Forms.Core
{
    [DataContract(Name = "recordActionType")]
    public abstract class RecordActionType : ProviderBase, IRecordActionType
    {
        private bool m_NeedsConfirm = false;
        private string m_ConfirmMessage = "";
                

        /// <summary>
        /// This is where the magic happens, exectute will be called on the record action type when its time for it to run
        /// </summary>
        /// <param name="record">The record containing the user submitted data</param>
        /// <param name="form">The Forms definition</param>
        /// <returns></returns>
        public abstract RecordActionStatus Execute(Record record, Form form);


        /// <summary>
        /// The icon to show in the UI
        /// </summary>
        [DataMember(Name = "icon")]
        public virtual string Icon { get; set; }

        /// <summary>
        /// The angularjs function call to run when the changelog action button is clicked in the UI
        /// </summary>
        [DataMember(Name = "action")]
        public virtual string JsAction { get; set; }

        /// <summary>
        /// Set to true if you want the user to be promted with a confirm dialog before your changelog item is actually executed
        /// </summary>
        [DataMember(Name = "needsConfirm")]
        public virtual bool NeedsConfirm
        {
            get
            {
                return m_NeedsConfirm;
            }
            set
            {
                m_NeedsConfirm = value;
            }
        }

        /// <summary>
        /// The message to show in the confirm dialog
        /// </summary>
        [DataMember(Name = "confirmMessage")]
        public virtual string ConfirmMessage
        {
            get
            {
                return m_ConfirmMessage;
            }
            set
            {
                m_ConfirmMessage = value;
            }
        }

        /// <summary>
        /// Each key must name a public settable property of the concrete type; an unknown key makes
        /// InvokeMember throw, and earlier keys stay applied.
        /// </summary>
        public void LoadSettings(Dictionary<string, string> settings)
        {
            foreach (string key in settings.Keys)
            {
                // Values are passed as strings, so a property that is not a string needs a binder
                // able to convert them, or the call fails.
                GetType().InvokeMember(key, System.Reflection.BindingFlags.SetProperty, null, this, new object[] { settings[key] });
            }
        }

        /// <summary>
        /// Returns true if we have settings
        /// </summary>
        /// <returns></returns>
        public virtual bool HasSettings()
        {
            bool hasSettings = false;
                      
            // Includes inherited public properties; the first one carrying a Setting attribute is
            // enough.
            foreach (var prop in this.GetType().GetProperties())
            {             
                object[] attributes = prop.GetCustomAttributes(typeof(Setting), true);
                if (attributes.Length > 0)
                {                  
                    hasSettings = true;
                    break;
                }
            }

            return hasSettings;
        }

        /// <summary>
        /// Keys are property names, so they match the keys LoadSettings expects.
        /// </summary>
        public virtual Dictionary<string, Setting> Settings()
        {
            Dictionary<string, Setting> settings = new Dictionary<string, Setting>();
            foreach (var prop in this.GetType().GetProperties())
            {
                object[] attributes = prop.GetCustomAttributes(typeof(Setting), true);               
                // Only the first Setting attribute on a property is used.
                if (attributes.Length > 0) settings.Add(prop.Name, (Setting)attributes[0]);
            }

            return settings;
        }

    }
}
