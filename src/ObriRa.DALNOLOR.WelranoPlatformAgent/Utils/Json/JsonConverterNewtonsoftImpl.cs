/*
 * Builds one Newtonsoft.Json settings object from the given switches in the constructor and passes
 * it to every serialize and deserialize call, so both directions follow the same rules.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Json
{
    /// <summary>
    /// IJsonConverter on Newtonsoft.Json. Camel case applies to property names only; dictionary
    /// keys (profile ids, chamber serials) are written as they are.
    /// </summary>
    public class JsonConverterNewtonsoftImpl : IJsonConverter
    {
        private readonly JsonSerializerSettings settings;

        public JsonConverterNewtonsoftImpl(IJsonConverterSettings converterSettings)
        {
            settings = new JsonSerializerSettings
            {
                TypeNameHandling = converterSettings.IncludeTypeNames ? TypeNameHandling.Auto : TypeNameHandling.None,
                NullValueHandling = converterSettings.IgnoreNullValues ? NullValueHandling.Ignore : NullValueHandling.Include,
                Formatting = converterSettings.IndentLines ? Formatting.Indented : Formatting.None
            };
            // Without camel case no resolver is set, so Newtonsoft's default keeps property names
            // exactly as declared in C#.
            if (converterSettings.NamesAreCamelCase)
            {
                settings.ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() };
            }
        }

        public string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, settings);
        }

        public T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        public object Deserialize(string json, Type type)
        {
            return JsonConvert.DeserializeObject(json, type, settings);
        }
    }
}
