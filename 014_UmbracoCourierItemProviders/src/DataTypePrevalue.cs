/*
 * One prevalue of a data type, given by alias, sort order and value.
 */
using Umbraco.Courier.Core;
using System.Xml.Serialization;

namespace Umbraco.Courier.ItemProviders
{
    public class DataTypePrevalue
    {
        public string Alias { get; set; }
        public int SortOrder { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Excluded from both XML and hash, so prevalues that differ only in Id compare as equal.
        /// </summary>
        [XmlIgnore]
        [HashIgnore]
        public int Id { get; set; }
    }
}
