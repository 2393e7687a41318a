/*
 * Defines the chamber mode and state that go to the cloud, which Json.NET writes as member names
 * rather than numbers. ModeAndState pairs the two and compares by value, so two separate instances
 * with the same mode and state are equal.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Constants;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel
{
    /// <summary>
    /// Member names are the values sent to the cloud.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ChamberMode
    {
        manual,
        auto
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ChamberState
    {
        stopped,
        started,
        planned,
        paused,
        continued
    }

    public class ModeAndState
    {
        public ChamberMode Mode { get; set; }
        public ChamberState State { get; set; }

        public override bool Equals(object obj)
        {
            return obj is ModeAndState other && Mode == other.Mode && State == other.State;
        }

        public override int GetHashCode()
        {
            // Example: auto (1) with paused (3) gives 1 * 31 + 3 = 34. Pairs that are equal under
            // Equals always get the same hash.
            return (int)Mode * 31 + (int)State;
        }

        public override string ToString()
        {
            return $"{Mode}/{State}";
        }
    }

    public class ChamberOperatingInfo
    {
        /// <summary>
        /// ChamberOperatingInfo uses the enums from Constants, not ChamberMode and ChamberState, so
        /// its values are converted separately.
        /// </summary>
        public ChamberOperationModes OperatingMode { get; set; }
        public ChamberOperationStates OperatingState { get; set; }
    }
}
