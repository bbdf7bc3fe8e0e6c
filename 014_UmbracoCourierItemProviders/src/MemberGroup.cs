/*
 * Member group item identified by its unique id; all of its other members are obsolete.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.ItemProviders
{
    public class MemberGroup : Item
    {
        public Guid UniqueId { get; set; }
        
        /// <summary>
        /// SortOrder, Level, CreateDate and User all carry XmlIgnore and HashIgnore, so setting
        /// them changes neither the written file nor the hash.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This doesn't need to be used and serves no purpose for deploy")]
		[HashIgnore]
		[XmlIgnore]
        public int SortOrder { get; set; }
        
        /// <summary>
        /// Unlike the other three, Level is not hidden from editor browsing.
        /// </summary>
        [Obsolete("This doesn't need to be used and serves no purpose for deploy")]
		[HashIgnore]
		[XmlIgnore]
        public short Level { get; set; }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This doesn't need to be used and serves no purpose for deploy")]
		[HashIgnore]
		[XmlIgnore]
        public DateTime CreateDate { get; set; }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This doesn't need to be used and serves no purpose for deploy")]
		[HashIgnore]
		[XmlIgnore]
        public string User { get; set; }
    }
}
