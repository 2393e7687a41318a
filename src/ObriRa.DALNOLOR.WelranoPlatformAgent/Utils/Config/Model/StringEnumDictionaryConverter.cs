using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.Model
{
    /// <summary>
    /// Writes a dictionary keyed by an enum as a JSON object whose property names are the enum
    /// member names, and reads it back; unknown names fail with a JsonSerializationException.
    /// </summary>
    public class StringEnumDictionaryConverter<K, V> : JsonConverter<Dictionary<K, V>> where K : struct, Enum
    {
        public override void WriteJson(JsonWriter writer, Dictionary<K, V> value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            foreach (var entry in value)
            {
                writer.WritePropertyName(entry.Key.ToString());
                serializer.Serialize(writer, entry.Value);
            }
            writer.WriteEndObject();
        }

        public override Dictionary<K, V> ReadJson(JsonReader reader, Type objectType, Dictionary<K, V> existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var result = new Dictionary<K, V>();
            foreach (var property in JObject.Load(reader).Properties())
            {
                if (!Enum.TryParse(property.Name, false, out K key) || !Enum.IsDefined(typeof(K), key))
                    throw new JsonSerializationException($"'{property.Name}' is not a member of {typeof(K).Name}");
                result[key] = property.Value.ToObject<V>(serializer);
            }
            return result;
        }
    }
}
