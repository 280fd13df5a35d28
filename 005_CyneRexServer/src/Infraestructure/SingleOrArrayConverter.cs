using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace CyneRex.Server.Infraestructure
{
    /// <summary>
    /// Reads a T[] from either a JSON array or a single T; writes the array as is.
    /// </summary>
    public class SingleOrArrayConverter<T> : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(T[]);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            if (token.Type == JTokenType.Null)
                return null;

            return token.Type == JTokenType.Array ? token.ToObject<T[]>(serializer) : new[] { token.ToObject<T>(serializer) };
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => serializer.Serialize(writer, value);
    }
}
