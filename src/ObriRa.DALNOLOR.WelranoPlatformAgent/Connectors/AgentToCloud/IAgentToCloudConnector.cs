using System;
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud
{
    /// <summary>
    /// The agent's link to the cloud: registration, connections, metadata and events of the devices.
    /// </summary>
    public interface IAgentToCloudConnector : IDisposable
    {
        /// <summary>
        /// Raised with the ids of all chambers the cloud has registered so far.
        /// </summary>
        event EventHandler<List<string>> DeviceRegistrationCompleted;

        void Connect(Gateway gateway);
        void Connect(Chamber chamber);
        void Disconnect(Gateway gateway);
        void Disconnect(Chamber chamber);
        void Register(Chamber chamber);
        void Unregister(Chamber chamber);
        void RegisterAll(string gatewayDeviceId, List<Chamber> chambers);
        void ReportRegisteredDevices(string gatewayDeviceId, List<Chamber> allChambers);
        void PublishMetaData(Gateway gateway);
        void PublishMetaData(Chamber chamber);
        void PublishProfiles(Chamber chamber);
        void SendError(Chamber chamber, Error error);
        void SendModeAndState(Chamber chamber, ModeAndState modeAndState);
        void SendTelemetryDataSet(Chamber chamber, TelemetryDataSet telemetryDataSet);
        void ProcessEventQueue();
    }
}
