using System;
using System.IO;
using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.Core.Serialization
{
    /// <summary>
    /// An abstract class that should be used to implement a proper serializer type for the courier revisions since revisions 
    /// are hashed as the entire courier file, not the serialized version.
    /// </summary>
    /// <remarks>
    /// Should never implement ISerializer, if you should have an output or input that doesn't take the full revision 
    /// structure XML is the only output/input that it should ever output.
    /// </remarks>
    [System.Obsolete("This class isn't used, do not use it, it will be removed in the future")]
    public abstract class BaseSerializer
    {
        /// <summary>
        /// Unlike Serializer, these members take no ExecutionContext. Nothing here delegates to
        /// XmlSerializerManager.
        /// </summary>
        public abstract byte[] Serialize(object o, Type t);

        public abstract T Deserialize<T>(byte[] serializedObject);

        public abstract ItemMatch Match(byte[] client, byte[] server);

        /// <summary>
        /// Callers get the identifier and name back through the ref parameters.
        /// </summary>
        public abstract void GetIdentifier(Stream courierFileContent, ref ItemIdentifier itemid, ref string name);
        
    }
}
