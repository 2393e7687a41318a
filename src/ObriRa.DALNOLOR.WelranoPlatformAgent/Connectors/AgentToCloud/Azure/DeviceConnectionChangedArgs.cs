/*
 * Carries one device's id and whether its link to the hub is now up.
 */
using System;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure
{
    internal class DeviceConnectionChangedArgs : EventArgs
    {
        public DeviceConnectionChangedArgs(string deviceId, bool connected)
        {
            DeviceId = deviceId;
            Connected = connected;
        }

        public string DeviceId { get; private set; }
        public bool Connected { get; private set; }
    }
}
