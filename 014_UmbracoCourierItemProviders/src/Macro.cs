using System;
using System.Collections.Generic;
using Umbraco.Courier.Core;
using System.Xml.Serialization;

namespace Umbraco.Courier.ItemProviders
{
    /// <summary>
    /// A macro with its cache settings and its properties.
    /// </summary>
    public class Macro : Item
    {
        /// <summary>
        /// Properties starts empty, so a macro with no parameters still has a list.
        /// </summary>
        public Macro()
        {
            this.Properties = new List<MacroProperty>();
        }

        public Guid UniqueId { get; set; }
        public string Alias { get; set; }
        public string Assembly { get; set; }
        public bool CacheByPage { get; set; }
        public bool CachePersonalized { get; set; }
        /// <summary>
        /// File path for scriptable macro
        /// </summary>
        public string DLRScript { get; set; }
        /// <summary>
        /// List of macro properties
        /// </summary>
        public List<MacroProperty> Properties { get; set; }
        public int RefreshRate { get; set; }
        public bool RenderContent { get; set; }
        /// <summary>
        /// External type/class of the macro
        /// </summary>
        public string Type { get; set; }
        public bool UseInEditor { get; set; }
        /// <summary>
        /// A path to the actual usercontrol to use
        /// </summary>
        public string UserControl { get; set; }
        public string Xslt { get; set; }
    }
}
