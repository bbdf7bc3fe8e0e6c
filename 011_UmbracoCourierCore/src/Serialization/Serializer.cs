using System;
using System.IO;
using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.Core.Serialization
{
    public class Serializer
    {
        /// <summary>
        /// One static manager is shared by every caller, so its cached XmlSerializer instances are
        /// reused across the process.
        /// </summary>
        private static readonly XmlSerializerManager XSer = new XmlSerializerManager();

        /// <summary>
        /// Deserializes an object using an XML serializer
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="serializedObject"></param>
        /// <returns></returns>
        [System.Obsolete("Use the other method with a stream which is much more efficient")]
        public static T Deserialize<T>(byte[] serializedObject)
        {
            return XSer.Deserialize<T>(serializedObject);
        }

        public static T Deserialize<T>(Stream inputStream)
        {
            return XSer.Deserialize<T>(inputStream);
        }

        public static void GetIdentifier(ExecutionContext ctx, Stream courierFileContent, ref ItemIdentifier itemid, ref string name)
        {
            // The ref arguments are only assigned for values found in the XML. Anything not found
            // keeps the value the caller passed in.
            XSer.GetIdentifier(ctx, courierFileContent, ref itemid, ref name);
        }

        public static ItemMatch Match(byte[] client, byte[] server)
        {
            // Empty arrays are treated the same as null.
            return XSer.Match(client, server);
        }

        /// <summary>
        /// This is a very bad way to save serialized data to a file since it requires all of the data to be in memory before saving to disk
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="filePath"></param>
        /// <remarks>
        /// It would be so much nicer to be able to write direct to a file without the need for a byte array. Since our serializers output XML and we are using the 
        /// built-in mechanisms of .NET for this, the XmlWriter has the capability to write to a FileStream and the serializer can serialize into that.This is the 
        /// really efficient way to save to disk and it doesn't require the entire object graph 
        /// to be in memory, rather it is serialized in chunks to disk. We can't really do that with XML data since the format of the XML needs
        /// to have a root element so there has to be one root stream that gets serialized into. However.... that root stream can point to a temporary file instead
        /// of to a memory stream and then we just save that temporary file to the real location with File.Move, or even better we could change the path of the temp file which would
        /// prevent the file from having to move into a new directory but will just change the file path.
        /// </remarks>
        [Obsolete("This is terrible for performance, do not use this method, instead use the methods that work with Streams")]
        public static void SaveToFile(byte[] bytes, string filePath)
        {
            // FileMode.Create overwrites any existing file. Closing the BinaryWriter also closes
            // the FileStream.
            var fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite);
            var bw = new BinaryWriter(fs, Settings.Encoding);
            // Writing a byte array copies the raw bytes, so Settings.Encoding has no effect on the
            // output.
            bw.Write(bytes);
            bw.Close();
        }

        public static void SaveToFile(Stream input, string filePath)
        {
            using (var outputStream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
            {
                // A seekable input is copied from its start, whatever its position. A non-seekable
                // input is copied from its current position.
                if (input.CanSeek)
                    input.Position = 0;
                input.CopyTo(outputStream);
            }
        }

        /// <summary>
        /// Serializes an object using an XML serializer
        /// </summary>
        /// <param name="o"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        [Obsolete("This is terrible for performance, do not use this method, instead use the methods that work with Streams")]
        public static byte[] Serialize(object o, Type t)
        {
            // A null object gives null here, while SerializeToStream throws for the same input.
            if (o == null)
                return null;
            return XSer.Serialize(o, t);
        }

        /// <summary>
        /// Serializes an object to a Stream using an XML serializer
        /// </summary>
        /// <param name="o"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static Stream SerializeToStream(object o, Type t)
        {
            if (o == null)
                throw new ArgumentNullException("o");
            if (t == null)
                throw new ArgumentNullException("t");

            return XSer.SerializeToStream(o, t);
        }

        public static void SerializeToFile(object o, Type t, string filePath)
        {
            // The stream is disposed after copying, so the caller never sees it.
            using (var stream = SerializeToStream(o, t))
            {
                SaveToFile(stream, filePath);
            }
        }
    }
}
