/*
 * Compares two scans of the gateway and its chambers and reports what changed. Chambers of both
 * scans are keyed by serial number; keys only in the final scan are added, and keys only in the
 * initial scan are removed. Keys in both are checked for a changed connection, changed name/type
 * metadata, and changed profiles, with profiles compared through their JSON. For example, initial
 * {1: A, 2: B} and final {1: B} give A as removed and B compared with itself despite its new
 * index. The gateway is compared only when both scans have one.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices
{
    /// <summary>
    /// Compares two device scans. Chambers are matched by serial number, so a chamber that moved
    /// to another index is the same chamber, and another chamber at the same index is a removal
    /// plus an addition.
    /// </summary>
    internal class DeviceChanges
    {
        internal class CalculateChangesInput
        {
            public Gateway InitialGateway { get; set; }
            public Gateway FinalGateway { get; set; }
            public Dictionary<int, Chamber> InitialChambers { get; set; }
            public Dictionary<int, Chamber> FinalChambers { get; set; }
        }

        /// <summary>
        /// Every chamber listed is the one of the final scan, except the removed ones.
        /// </summary>
        internal class CalculateChangesResult
        {
            public List<Chamber> ChambersAdded { get; } = new List<Chamber>();
            public List<Chamber> ChambersRemoved { get; } = new List<Chamber>();
            public List<Chamber> ChambersWithChangedConnections { get; } = new List<Chamber>();
            public List<Chamber> ChambersWithChangedMetaData { get; } = new List<Chamber>();
            public List<Chamber> ChambersWithChangedProfiles { get; } = new List<Chamber>();
            public bool GatewayMetaDataChanged { get; set; }
        }

        /// <summary>
        /// Object type names are written into the JSON, so two profiles with equal fields but
        /// different profile classes compare as different.
        /// </summary>
        private static readonly JsonSerializerSettings ProfileJsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects };

        public CalculateChangesResult CalculateChanges(CalculateChangesInput input)
        {
            var result = new CalculateChangesResult();
            var initial = BySerialNumber(input.InitialChambers);
            var final = BySerialNumber(input.FinalChambers);

            // A chamber can land in several of the change lists at once; an added chamber is
            // listed only as added.
            foreach (var entry in final)
            {
                if (!initial.TryGetValue(entry.Key, out var before))
                {
                    result.ChambersAdded.Add(entry.Value);
                    continue;
                }
                var after = entry.Value;
                if (before.Connected != after.Connected)
                {
                    result.ChambersWithChangedConnections.Add(after);
                }
                if (before.Name != after.Name || before.ChamberType != after.ChamberType || before.ControllerType != after.ControllerType)
                {
                    result.ChambersWithChangedMetaData.Add(after);
                }
                // The comparison is of the serialized lists, so the same profiles in a different
                // order also count as changed.
                if (ToJson(before.Profiles, ProfileJsonSettings) != ToJson(after.Profiles, ProfileJsonSettings))
                {
                    result.ChambersWithChangedProfiles.Add(after);
                }
            }
            // Removed chambers come from the initial scan, since the final one no longer holds
            // them.
            result.ChambersRemoved.AddRange(initial.Where(entry => !final.ContainsKey(entry.Key)).Select(entry => entry.Value));

            // The gateway's metadata is its id and versions; the first scan has nothing to compare
            // them with.
            result.GatewayMetaDataChanged = input.InitialGateway != null && input.FinalGateway != null
                && (input.InitialGateway.DeviceId != input.FinalGateway.DeviceId
                    || ToJson(input.InitialGateway.Versions, null) != ToJson(input.FinalGateway.Versions, null));
            return result;
        }

        /// <summary>
        /// A null map yields an empty result, so a missing scan makes every chamber of the other
        /// scan added or removed.
        /// </summary>
        private static Dictionary<string, Chamber> BySerialNumber(Dictionary<int, Chamber> chambers)
        {
            var bySerial = new Dictionary<string, Chamber>();
            foreach (var chamber in chambers?.Values ?? Enumerable.Empty<Chamber>())
            {
                // A serial number seen twice keeps only the chamber enumerated last; SerialNumber
                // must not be null.
                bySerial[chamber.SerialNumber.Value] = chamber;
            }
            return bySerial;
        }

        private static string ToJson(object value, JsonSerializerSettings settings) => JsonConvert.SerializeObject(value, settings);
    }
}
