using Newtonsoft.Json;
using System;

namespace Umbraco.Forms.Core.Cache
{
    /// <summary>
    /// Json.NET converter that reads an interface-typed value as the concrete TClass. CanConvert
    /// matches only the exact TInterface type, ReadJson deserializes as TClass, and WriteJson hands
    /// the value straight back to the serializer.
    /// </summary>
    public class InterfaceJsonConverter<TInterface, TClass> : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return serializer.Deserialize<TClass>(reader);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TInterface);
        }
    }
}
