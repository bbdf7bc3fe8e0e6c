using System;
using System.Collections.Concurrent;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.Core.Serialization
{
    /// <summary>
    /// This class is responsible for serializing/deserializing any object into an XML format
    /// </summary>
    /// <remarks>
    /// We are caching our XmlSerializer instances because creating and caching them are very expensive
    /// </remarks>
    internal class XmlSerializerManager
    {
        /// <summary>
        /// One XmlSerializer per type, shared by every thread. GetOrAdd may build an extra one
        /// during a race, but only one is stored.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, XmlSerializer> TypeSerializers = new ConcurrentDictionary<Type, XmlSerializer>();

        /// <summary>
        /// Returns the serializer instance for the current type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public XmlSerializer GetSerializer(Type type)
        {
            return TypeSerializers.GetOrAdd(type, t => new XmlSerializer(t));
        }

        /// <summary>
        /// This method is used when we are dealing with a byte array, which might be an issue for large courier files since
        /// it will require the entire file to be in memory which we don't want.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="serializedObject"></param>
        /// <returns></returns>
        [Obsolete("Use the other method with a stream which is much more efficient")]
        public T Deserialize<T>(byte[] serializedObject)
        {
            var serializer = TypeSerializers.GetOrAdd(typeof(T), type => new XmlSerializer(type));
            using (var ms = new MemoryStream(serializedObject))
            {
                return (T)serializer.Deserialize(ms);

            }

        }

        public T Deserialize<T>(Stream inputStream)
        {
            var serializer = TypeSerializers.GetOrAdd(typeof(T), type => new XmlSerializer(type));
            // A seekable stream is rewound, so a stream that was just written can be passed in
            // directly.
            if (inputStream.CanSeek)
                inputStream.Position = 0;
            return (T)serializer.Deserialize(inputStream);
        }

        public void GetIdentifier(ExecutionContext ctx, Stream courierFileContent, ref ItemIdentifier itemid, ref string name)
        {
            if (courierFileContent.CanSeek)
                courierFileContent.Seek(0, SeekOrigin.Begin);

            //holder vars
            string nameValue = null;
            string idValue = null;
            Guid? providerIdValue = null;
            ItemIdentifier id = null;

            // Expected shape: root > Name, and root > ItemId > Id and ProviderId. The root (depth
            // 0) is skipped. Deeper levels are only read once an ItemId element has raised
            // maxDepth to 2.
            using (var xmlReader = XmlReader.Create(courierFileContent))
            {
                //this is a hard coded optimization - we are limiting the depth of searching.
                var maxDepth = 1;
                // The loop stops once all three values are found, or at the end of the document.
                // Either way, only the values found are assigned.
                while (xmlReader.Read()
                       && (nameValue == null || idValue == null || providerIdValue == null))
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (xmlReader.Depth != 0 && xmlReader.Depth <= maxDepth)
                        {
                            if (xmlReader.Depth == 1)
                            {
                                if (nameValue == null && xmlReader.Name == "Name")
                                    name = nameValue = xmlReader.ReadInnerXml();
                                else if (xmlReader.Name == "ItemId")
                                    maxDepth = 2;
                            }
                            else
                            {
                                if (idValue == null && xmlReader.Name == "Id")
                                {
                                    idValue = xmlReader.ReadInnerXml();
                                }
                                else if (providerIdValue == null && xmlReader.Name == "ProviderId")
                                {
                                    // A ProviderId that is not a valid Guid throws a
                                    // FormatException here.
                                    providerIdValue = Guid.Parse(xmlReader.ReadInnerXml());
                                }
                                // An identifier is created only when both Id and ProviderId have
                                // been found.
                                if (idValue != null && providerIdValue != null)
                                    itemid = id = ctx.CreateId(idValue, providerIdValue.Value);
                                //This is the absolute end condition - we've got all the data we need!
                                if (id != null && nameValue != null)
                                    return;
                            }
                        }
                    }
                }
            }
        }

        public ItemMatch Match(byte[] client, byte[] server)
        {
            // The server side is checked before the client side. If both are empty, the result is
            // BothIsNull and never a one-sided result.
            if (client == null || client.Length == 0)
            {
                if (server == null || server.Length == 0)
                    return ItemMatch.BothIsNull;
            }

            if (server == null || server.Length == 0)
                return ItemMatch.ServerIsNull;

            if (client == null || client.Length == 0)
                return ItemMatch.ClientIsNull;

            string clientXML = Settings.Encoding.GetString(client);
            string serverXML = Settings.Encoding.GetString(server);

            // The comparison is case-insensitive on the decoded text, so two documents that differ
            // only in letter case count as a Match.
            if (string.Compare(clientXML, serverXML, StringComparison.OrdinalIgnoreCase) == 0)
                return ItemMatch.Match;

            return ItemMatch.NoMatch;
        }

        /// <summary>
        /// Serializes an object using the XmlSerializer and returns the XML data as a byte array. This method is not direct to a file stream which is 
        /// more memory efficient .
        /// </summary>
        /// <param name="o"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        [Obsolete("Use the other method with a stream which is much more efficient")]
        public byte[] Serialize(object o, Type t)
        {
            using (var ms = SerializeToStream(o, t))
            {
                return ms.ToArray();
            }
        }

        public MemoryStream SerializeToStream(object o, Type t)
        {
            var serializer = TypeSerializers.GetOrAdd(t, type => new XmlSerializer(type));
            var ms = new MemoryStream();
            // Leaving out the declaration, with fixed indentation and newline handling, keeps the
            // output the same for the same object. Match compares this text.
            using (var w = XmlWriter.Create(ms, new XmlWriterSettings()
                {
                    OmitXmlDeclaration = true,
                    Indent = true,
                    NewLineHandling = NewLineHandling.Entitize,
                    IndentChars = "    ",
                    Encoding = System.Text.Encoding.UTF8
                }))
            {

                serializer.Serialize(w, o);
                w.Flush();
            }
            // Disposing the XmlWriter does not close the stream. It is rewound so the caller reads
            // from the start, and the caller owns and must dispose it.
            ms.Seek(0, SeekOrigin.Begin);
            //note: the memory stream must not be closed so that the stream can be copied to other stream objects
            return ms;
        }
    }
}
