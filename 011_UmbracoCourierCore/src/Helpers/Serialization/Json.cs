/*
 * Converts objects to and from JSON text with DataContractJsonSerializer, using the object's
 * runtime type.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Umbraco.Courier.Core.Helpers.Serialization
{
    public class Json
    {
         
        public static T Deserialise<T>(string json)
        {
            // Creating an instance first supplies the type for the serializer, so T needs a public
            // parameterless constructor or must be a value type.
            T obj = System.Activator.CreateInstance<T>();
            // The JSON string is handed to the reader as UTF-16 bytes.
            using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(json)))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
                obj = (T)serializer.ReadObject(ms);
                return obj;
            }
        }

        public static string Serialize<T>(T obj)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.WriteObject(ms, obj);
                // Output bytes are decoded as UTF-8.
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

    }
}
