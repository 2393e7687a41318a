/*
 * Event data that holds a gateway device id and its current chamber list; the constructor sets
 * both, and they are read-only from outside, with the list stored as given.
 */
using System;
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices
{
    class ChamberListChangedEventArgs : EventArgs
    {
        public string GatewayDeviceId { get; private set; } 
        public List<Chamber> CurrentChambers { get; private set; } 

        public ChamberListChangedEventArgs(string gatewayDeviceId, List<Chamber> currentChambers)
        {
            this.GatewayDeviceId = gatewayDeviceId;
            this.CurrentChambers = currentChambers;
        }
    }
}
