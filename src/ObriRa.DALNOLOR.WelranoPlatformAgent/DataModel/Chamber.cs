/*
 * Holds what the agent knows about one chamber of the installation: its position, identity,
 * controller and chamber type, profiles, errors, connection state and archiving rate. Its device
 * id is the serial number value, and its gateway id comes from Gateway.GetDeviceId. A chamber
 * without a serial number therefore has a null DeviceId, and one without a gateway serial number
 * has a null GatewayDeviceId.
 */
using System;
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.Profiles;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel
{
    public class Chamber : Device
    {
        /// <summary>
        /// 1-based position of the chamber in the Simpati installation.
        /// </summary>
        public int Index { get; set; }
        public string Name { get; set; }
        public ChamberSerialNumber SerialNumber { get; set; }
        public GatewaySerialNumber GatewaySerialNumber { get; set; }
        public int ControllerType { get; set; }
        public int ChamberType { get; set; }
        public string ChamberTypeName { get; set; }
        /// <summary>
        /// Profiles and Errors start empty rather than null. The HashSet keeps an error only once,
        /// as far as Error's own equality decides.
        /// </summary>
        public List<Profile> Profiles { get; set; } = new List<Profile>();
        public HashSet<Error> Errors { get; set; } = new HashSet<Error>();
        public bool Connected { get; set; }
        public int ArchivingRateInSeconds { get; set; }
        public DateTime? DataRefreshedAt { get; set; }

        /// <summary>
        /// The serial number's value; callers look chambers up by new ChamberSerialNumber(deviceId).
        /// </summary>
        public override string DeviceId => SerialNumber?.Value;
        public string GatewayDeviceId => Gateway.GetDeviceId(GatewaySerialNumber);

        public override string ToString()
        {
            // Example: index 3 with serial value "X" gives "3:X". A chamber without a serial
            // number gives "3:", because interpolating null yields nothing.
            return $"{Index}:{DeviceId}";
        }
    }
}
