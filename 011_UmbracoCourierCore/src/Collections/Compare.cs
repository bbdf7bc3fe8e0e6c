/*
 * Holds one item's identity, name, timestamp and a pair of hashes, one for its source copy and one
 * for its destination copy. It converts this record to and from an XML element with one child node
 * per value. FromXml selects children by name, so it does not depend on the order ToXml writes
 * them in. State reduces the two hashes to a single comparison outcome.
 */
using System;
using System.Xml;
using Umbraco.Courier.Core.Application.Enums;
using Umbraco.Courier.Core.Helpers;

namespace Umbraco.Courier.Core.Collections
{
    /// <summary>
    /// Represents an item used during comparison, linked to the items identifier
    /// </summary>
    public class Compare
    {

        public ItemIdentifier ItemId { get; set; }
        public string Name { get; set; }
        public DateTime Timestamp { get; set; }
        public string SourceHash { get; set; }
        public string DestinationHash { get; set; }

        /// <summary>
        /// Builds the identifier through the context's CreateId, unlike the overload below.
        /// Guid.Parse and DateTime.Parse throw when the provider or timestamp text cannot be
        /// parsed.
        /// </summary>
        public static Compare FromXml(ExecutionContext ctx, XmlNode n)
        {
            var c = new Compare
            {
                ItemId = ctx.CreateId(Xml.GetNodeValue(n.SelectSingleNode("id")), Guid.Parse(Xml.GetNodeValue(n.SelectSingleNode("provider")))),
                Name = Xml.GetNodeValue(n.SelectSingleNode("name")),
                Timestamp = DateTime.Parse(Xml.GetNodeValue(n.SelectSingleNode("timestamp"))),
                SourceHash = Xml.GetNodeValue(n.SelectSingleNode("sourcehash")),
                DestinationHash = Xml.GetNodeValue(n.SelectSingleNode("destinationhash"))
            };

            return c;
        }

        public static Compare FromXml(XmlNode n)
        {
            var c = new Compare
            {
                ItemId = new ItemIdentifier(Xml.GetNodeValue(n.SelectSingleNode("id")), Guid.Parse(Xml.GetNodeValue(n.SelectSingleNode("provider")))),
                Name = Xml.GetNodeValue(n.SelectSingleNode("name")),
                Timestamp = DateTime.Parse(Xml.GetNodeValue(n.SelectSingleNode("timestamp"))),
                SourceHash = Xml.GetNodeValue(n.SelectSingleNode("sourcehash")),
                DestinationHash = Xml.GetNodeValue(n.SelectSingleNode("destinationhash"))
            };

            return c;
        }

        public XmlNode ToXml(XmlDocument x)
        {
            var n = Xml.addTextNode(x, "compare", "");
            n.AppendChild(Xml.addTextNode(x, "id", this.ItemId.Id));
            n.AppendChild(Xml.addTextNode(x, "provider", this.ItemId.ProviderId.ToString()));
            n.AppendChild(Xml.addTextNode(x, "name", this.Name));
            // The sortable "s" format is culture-independent, so DateTime.Parse in FromXml reads
            // it back, but fractions of a second are dropped.
            n.AppendChild(Xml.addTextNode(x, "timestamp", this.Timestamp.ToString("s")));
            n.AppendChild(Xml.addTextNode(x, "sourcehash", this.SourceHash));
            n.AppendChild(Xml.addTextNode(x, "destinationhash", this.DestinationHash));
            return n;
        }

        public CompareState State()
        {
            // The both-empty case is tested first so it is not reported as one-sided; null and
            // empty strings count alike. For example, Source "abc" with Destination "" gives
            // DestinationNull.
            if (String.IsNullOrEmpty(DestinationHash) && String.IsNullOrEmpty(SourceHash))
                return CompareState.BothNull;

            if (String.IsNullOrEmpty(DestinationHash))
                return CompareState.DestinationNull;

            if (String.IsNullOrEmpty(SourceHash))
                return CompareState.SourceNull;

            // This is an ordinal, case-sensitive comparison, so hashes that differ only in letter
            // case give NotEqual.
            if (DestinationHash == SourceHash)
                return CompareState.Equal;

            return CompareState.NotEqual;
        }
    }
}
