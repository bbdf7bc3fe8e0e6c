/*
 * Deep-copies an object by binary-serializing it into a memory stream and deserializing a new
 * object graph from that stream, with a chained surrogate selector added to the formatter.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Umbraco.Forms.Data.CloneHelper
{
    public static class DeepCloning
    {

        public static T Clone<T>(this T obj)
        {
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            binaryFormatter.SurrogateSelector = new SurrogateSelector();
            // allow serialization and deserialization of unseriazable types
            binaryFormatter.SurrogateSelector.ChainSelector(new NonSerialiazableTypeSurrogateSelector());
            using (var ms = new MemoryStream())
            {
                binaryFormatter.Serialize(ms, obj);
                // Rewinds the stream so deserialization reads from the start of the bytes just
                // written.
                ms.Position = 0;
                return (T)binaryFormatter.Deserialize(ms);
            }

        }

    }
}
