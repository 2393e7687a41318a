using System.Linq;
using Newtonsoft.Json;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel
{
    /// <summary>
    /// A chamber's serial number, which is also its device id in the cloud. Two instances are equal
    /// when their values are.
    /// </summary>
    public class ChamberSerialNumber
    {
        /// <summary>
        /// The characters besides letters and digits that a cloud device id may hold.
        /// </summary>
        private const string AllowedSpecialChars = "-.:+%_#*?!(),=@$'";

        public string Value { get; }
        /// <summary>
        /// True when the value was built from the gateway serial and the chamber index because the
        /// chamber's own serial could not be used.
        /// </summary>
        public bool FallbackUsed { get; }

        public ChamberSerialNumber(string value) : this(value, false)
        {
        }

        [JsonConstructor]
        private ChamberSerialNumber(string value, bool fallbackUsed)
        {
            Value = value;
            FallbackUsed = fallbackUsed;
        }

        /// <summary>
        /// Uses the trimmed serial when it can serve as a device id: not empty, not "0" (which
        /// controllers report for a missing serial), at most 128 characters of the allowed set.
        /// Otherwise the fallback is used. The controller type does not change the rule.
        /// </summary>
        public static ChamberSerialNumber Create(int controllerType, GatewaySerialNumber gatewaySerialNumber, string serial, int index)
        {
            var trimmed = serial?.Trim();
            if (string.IsNullOrEmpty(trimmed) || trimmed == "0" || trimmed.Length > 128 ||
                !trimmed.All(c => char.IsAsciiLetterOrDigit(c) || AllowedSpecialChars.Contains(c)))
            {
                return CreateFallback(gatewaySerialNumber, index);
            }
            return new ChamberSerialNumber(trimmed);
        }

        /// <summary>
        /// Example: gateway serial value "SIM-4711-3f2a" and index 2 give "SIM-4711-3f2a-2".
        /// </summary>
        public static ChamberSerialNumber CreateFallback(GatewaySerialNumber gatewaySerialNumber, int index)
        {
            return new ChamberSerialNumber($"{gatewaySerialNumber.Value}-{index}", true);
        }

        public override bool Equals(object obj)
        {
            return obj is ChamberSerialNumber other && Value == other.Value;
        }

        public override int GetHashCode()
        {
            return Value?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
