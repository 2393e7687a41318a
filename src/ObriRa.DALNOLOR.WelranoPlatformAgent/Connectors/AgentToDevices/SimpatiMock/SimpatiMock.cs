/*
 * Device snapshot of one gateway, its chambers and operating info keyed by integer, read from and
 * written to a JSON file. Load reads the whole file and deserializes it, and Store serializes this
 * object and overwrites the file. Both use one static converter built with settings that include
 * type names.
 */
using System.IO;
using Newtonsoft.Json;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Json;

// ReSharper disable ConvertToAutoProperty

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices.SimpatiMock
{
    using System.Collections.Generic;
    using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;

    internal class SimpatiMock : JsonObject
    {
        private static IJsonConverter jsonConverter;

        static SimpatiMock()
        {
            jsonConverter = new JsonConverterNewtonsoftImpl(new SimpatiMockJsonSettings());
        }

        /// <summary>
        /// Relative path, so the file is resolved against the process's current working directory.
        /// </summary>
        public const string PathToJsonFile = "simpatimock.json";

        public Gateway Gateway { get; set; }

        public List<Chamber> Chambers { get; set; }

        public Dictionary<int, ChamberOperatingInfo> OperatingInfos { get; set; }

        public static SimpatiMock Load()
        {
            var json = File.ReadAllText(PathToJsonFile);

            return FromJson(json);
        }

        public override string ToJson() => jsonConverter.Serialize(this);

        public void Store()
        {
            File.WriteAllText(PathToJsonFile, this.ToJson());
        }

        private static SimpatiMock FromJson(string json) => jsonConverter.Deserialize<SimpatiMock>(json);
    } 
}
