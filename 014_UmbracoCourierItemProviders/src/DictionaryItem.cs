using System.Collections.Generic;
using System.Xml.Serialization;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Helpers;

namespace Umbraco.Courier.ItemProviders
{
    /// <summary>
    /// A dictionary entry with its translations.
    /// </summary>
    public class DictionaryItem : Item
    {
        /// <summary>
        /// Translations start empty, so an entry with no translations still has a list to read.
        /// </summary>
        public DictionaryItem()
        {
            this.Translations = new List<Translation>();
        }

        /// <summary>
        /// Setting this to xml ignore and hash ignore so that things are still easy to do in the plugins but won't take effect in the file
        /// </summary>
        [HashIgnore]
        [XmlIgnore]
        public int Id { get; set; }

        public string Parent { get; set; }
        
        public List<Translation> Translations { get; set; }
    }
}
