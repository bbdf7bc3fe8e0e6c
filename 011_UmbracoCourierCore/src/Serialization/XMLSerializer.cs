/*
 * Turns objects into XML bytes and back with XmlSerializer, and inspects or compares serialized
 * item content. Serialize and SerializeToXml share SerializeToStream, which writes indented XML
 * with no declaration, in Settings.Encoding, into a memory stream. GetIdentifier reads the ItemId
 * and Name children of the root element. Match sorts a client/server pair by emptiness before
 * comparing their decoded text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Helpers;

namespace Umbraco.Courier.Core.Serialization
{
    internal class XMLSerializer : BaseSerializer
    {
        public override T Deserialize<T>(byte[] serializedObject)
        {
            var serializer = new XmlSerializer(typeof(T));

            using (var ms = new MemoryStream(serializedObject))
            {
                T result = (T)serializer.Deserialize(ms);
                return result;
            }
        }

        public override void GetIdentifier(byte[] courierFileContent, ref ItemIdentifier itemid, ref string name)
        {
            using (var ms = new MemoryStream(courierFileContent))
            {
                var document = new XmlDocument();
                // Setting the resolver to null keeps the load from fetching external DTDs or
                // entities that the content refers to.
                document.XmlResolver = null;
                document.Load(ms);
                // The path matches an ItemId child of whatever the root element is, so any
                // serialized item type works.
                var node = document.SelectSingleNode(@"/*/ItemId");
            
                itemid = new ItemIdentifier(Xml.GetNodeValue(node.SelectSingleNode("Id")), new Guid(Xml.GetNodeValue(node.SelectSingleNode("ProviderId"))));

                node = document.SelectSingleNode(@"/*/Name");
                name = Xml.GetNodeValue(node);
            }
        }

        public override ItemMatch Match(byte[] client, byte[] server)
        {
            // Null and zero-length arrays count as missing. For example, an empty client with a
            // non-empty server fails the first two tests and returns ClientIsNull.
            if ((client == null || client.Length == 0) && (server == null || server.Length == 0))
            {
                return ItemMatch.BothIsNull;
            }
            else if ((server == null || server.Length == 0))
            {
                return ItemMatch.ServerIsNull;
            }
            else if ((client == null || client.Length == 0))
            {
                return ItemMatch.ClientIsNull;
            }

            var clientString = Settings.Encoding.GetString(client);
            var serverString = Settings.Encoding.GetString(server);

            // Text that differs only in letter case counts as a match, but any difference in
            // whitespace or formatting does not.
            if (string.Compare(clientString, serverString, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return ItemMatch.Match;
            }
            else
            {
                return ItemMatch.NoMatch;
            }

        }

        public override byte[] Serialize(object o, Type t)
        {
            using(var ms = this.SerializeToStream(o, t))
            {
                // ToArray copies the whole buffer whatever the stream position is, so no rewind is
                // needed here.
                return ms.ToArray();
            }
        }

        public XmlDocument SerializeToXml(object o, Type t)
        {
            var doc = new XmlDocument();
            doc.CreateXmlDeclaration("1.0", "UTF-8", "yes");

            using (var ms = this.SerializeToStream(o, t))
            {
                // Writing leaves the position at the end, and without this rewind Load would start
                // reading at end of stream.
                ms.Position = 0;
                doc.Load(ms);

                return doc;
            }
        }

        private MemoryStream SerializeToStream(object o, Type t)
        {
            var ms = new MemoryStream();
            var serializer = new XmlSerializer(t);
            var setting = new XmlWriterSettings() { 
                OmitXmlDeclaration = true,
                Indent = true,
                NewLineHandling = NewLineHandling.Entitize,
                IndentChars = "    ",
                Encoding = Settings.Encoding };
            var writer = XmlWriter.Create(ms, setting);

            serializer.Serialize(writer, o);

            return ms;
        }
    }
}
