namespace ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel
{
    /// <summary>
    /// The Simpati installation serial together with the id of the machine it runs on, so one
    /// installation moved to another machine counts as another gateway.
    /// </summary>
    public class GatewaySerialNumber
    {
        public string Serial { get; }
        public string HardwareId { get; }
        /// <summary>
        /// Example: serial "SIM-4711" on hardware "3f2a" gives "SIM-4711-3f2a".
        /// </summary>
        public string Value => $"{Serial?.Trim()}-{HardwareId}";

        public GatewaySerialNumber(string serial, string hardwareId)
        {
            Serial = serial;
            HardwareId = hardwareId;
        }

        public override bool Equals(object obj)
        {
            return obj is GatewaySerialNumber other && Value == other.Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
