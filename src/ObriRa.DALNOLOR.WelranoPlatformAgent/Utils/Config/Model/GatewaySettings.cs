/*
 * Holds the registered gateways of one stage and looks them up by gateway device id.
 */
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.RegisteredDevices;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.Model
{
    public class GatewaySettings
    {
        public List<RegisteredGateway> RegisteredGateways { get; set; } = new List<RegisteredGateway>();

        public RegisteredGateway this[string gatewayDeviceId]
        {
            // Uses an ordinal, case-sensitive match and returns the first match or null.
            get => RegisteredGateways.Find(gw => string.Equals(gatewayDeviceId, gw.GatewayDeviceId));
        }


        public bool IsRegistered(string gatewayDeviceId)
        {
            return this[gatewayDeviceId] != null;
        }

        /// <summary>
        /// Replaces the first entry with the same device id in place, or appends when none matches.
        /// Entries added only this way therefore stay unique by id.
        /// </summary>
        public void AddOrUpdate(RegisteredGateway registeredGateway)
        {
            var i = RegisteredGateways.FindIndex(gw => gw.GatewayDeviceId == registeredGateway.GatewayDeviceId);

            if (i >= 0)
                RegisteredGateways[i] = registeredGateway;
            else
                RegisteredGateways.Add(registeredGateway);
        }
    }
}
