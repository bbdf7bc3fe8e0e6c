using System;
using System.Xml.Serialization;
using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.Core
{
    /// <summary>
    /// One difference between the packaged (server) and the target's (client) version of an item.
    /// Crosses the remote endpoint, so it stays XML-serialisable.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(int))]
    public class ItemConflict
    {
        public ItemIdentifier ItemId { get; set; }
        public string ConflictKey { get; set; }
        public string ConflictDescription { get; set; }
        public ItemConflictType ConflictType { get; set; }
        public object ClientValue { get; set; }
        public object ServerValue { get; set; }
    }
}
