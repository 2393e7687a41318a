/*
 * Connector whose operations all do nothing except ReportRegisteredDevices, which at once raises
 * DeviceRegistrationCompleted with the device ids of every chamber passed in, as though the cloud
 * had accepted them all. The two other events discard their handlers, so subscribing to them has
 * no effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Helper
{
    class AgentToCloudConnectorMockImpl : IAgentToCloudConnector
    {
        public event EventHandler<List<string>> DeviceRegistrationCompleted;
        public event EventHandler PublishAllMetaDataCompleted
        {
            add { }
            remove { }
        }
        public event EventHandler ProcessEventQueueCompleted
        {
            add { }
            remove { }
        }

        public void Connect(Gateway gateway)
        {
        }

        public void Connect(Chamber chamber)
        {
        }

        public void Disconnect(Gateway gateway)
        {
        }

        public void Disconnect(Chamber chamber)
        {
        }

        public void Dispose()
        {
        }

        public void ProcessEventQueue()
        {
        }

        public void PublishMetaData(Gateway gateway)
        {
        }

        public void PublishMetaData(Chamber chamber)
        {
        }

        public void PublishProfiles(Chamber chamber)
        {
        }

        public void Register(Chamber chamber)
        {
        }

        public void RegisterAll(string gatewayDeviceId, List<Chamber> allChambers)
        {
        }

        public void ReportRegisteredDevices(string gatewayDeviceId, List<Chamber> allChambers)
        {
            // Subscribers run inside this call. An empty list yields an event with an empty list,
            // no subscribers means nothing happens, and a null list throws in Select. Example:
            // chambers with ids C1 and C2 produce the list [C1, C2].
            this.DeviceRegistrationCompleted?.Invoke(this, allChambers.Select(chmb => chmb.DeviceId).ToList());
        }

        public void SendError(Chamber chamber, Error error)
        {
        }

        public void SendModeAndState(Chamber chamber, ModeAndState modeAndState)
        {
        }

        public void SendTelemetryDataSet(Chamber chamber, TelemetryDataSet telemetryDataSet)
        {
        }

        public void Unregister(Chamber chamber)
        {
        }
    }
}
