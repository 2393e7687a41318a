/*
 * Describes the gateway the agent runs on as a read-only record set in the constructor: serial
 * number, chamber and licence counts, and software versions. Its device id is the serial number
 * value behind a fixed prefix.
 */
namespace ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel
{
    public class Gateway : Device
    {
        public const string DeviceIdPrefix = "simpati-gateway-";

        public GatewaySerialNumber SerialNumber { get; }
        public int NumChambers { get; }
        public int NumLicences { get; }
        public Versions Versions { get; }

        public override string DeviceId => GetDeviceId(SerialNumber);

        public Gateway(GatewaySerialNumber serialNumber, int numChambers, int numLicences, Versions versions)
        {
            SerialNumber = serialNumber;
            NumChambers = numChambers;
            NumLicences = numLicences;
            Versions = versions;
        }

        /// <summary>
        /// Example: serial number value "SIM-4711-3f2a" gives "simpati-gateway-SIM-4711-3f2a".
        /// </summary>
        internal static string GetDeviceId(GatewaySerialNumber serialNumber)
        {
            // A null serial number gives a null id rather than the bare prefix, so
            // Chamber.GatewayDeviceId is null too for a chamber without a gateway serial.
            return serialNumber == null ? null : DeviceIdPrefix + serialNumber.Value;
        }

        public override string ToString()
        {
            return DeviceId;
        }
    }
}
