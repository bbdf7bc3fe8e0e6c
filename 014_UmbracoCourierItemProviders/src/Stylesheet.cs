/*
 * Stylesheet item holding its alias, file name, full content, a numeric id and a list of named
 * properties.
 */
using System.Collections.Generic;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders
{
    public class Stylesheet : Item
    {
        public Stylesheet()
        {
            // Properties starts empty rather than null.
            this.Properties = new List<StylesheetProperty>();
        }

        public string Alias { get; set; }
        public string Content { get; set; }
        public string FileName { get; set; }
        
        /// <summary>
        /// Hash-ignored but still serialized, since it has no XmlIgnore.
        /// </summary>
        [HashIgnore]
        public int Id { get; set; }
        public List<StylesheetProperty> Properties { get; set; }
    }
}
