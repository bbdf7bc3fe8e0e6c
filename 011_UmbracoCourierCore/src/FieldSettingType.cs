namespace Umbraco.Courier.Core
{
    using System.Collections.Generic;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Base class for all field setting types.
    /// </summary>
    public abstract class FieldSettingType : ProviderBase
    {
        /// <summary>
        /// Starts empty so readers need no null check unless null is assigned through the setter.
        /// </summary>
        private List<string> _prevalues = new List<string>();

        /// <summary>
        /// Gets or sets Prevalues.
        /// </summary>
        public List<string> Prevalues
        {
            get
            {
                return this._prevalues;
            }

            set
            {
                // Stores the given list itself, so later changes by the caller show here.
                this._prevalues = value;
            }
        }

        /// <summary>
        /// Gets or sets Value.  This is virtual so that it can be
        /// overridden by derived types
        /// </summary>
        public virtual string Value { get; set; }

        /// <summary>
        /// Renders this field setting type
        /// </summary>
        /// <returns>WebControl to be rendered</returns>
        public abstract WebControl RenderControl();
    }
}
