/*
 * Events raised for the differences found between two device scans, one per changed chamber or for
 * the gateway, plus a change of the chamber list as a whole.
 */
using System;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices
{
    /// <summary>
    /// Changes found between two device scans.
    /// </summary>
    internal interface IDeviceChangesListener
    {
        event EventHandler<Chamber> ChamberAdded;
        event EventHandler<Chamber> ChamberRemoved;
        event EventHandler<ChamberListChangedEventArgs> ChamberListChanged;
        event EventHandler<Chamber> ChamberProfileChanged;
        event EventHandler<Chamber> ChamberMetaDataChanged;
        event EventHandler<Gateway> GatewayMetaDataChanged;
        event EventHandler<Chamber> ChambersWithChangedConnections;
    }
}
