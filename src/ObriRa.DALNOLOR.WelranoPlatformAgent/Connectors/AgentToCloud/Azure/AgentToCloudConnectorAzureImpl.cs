/*
 * Implements the cloud connector by routing each call to one of four handlers: connecting and
 * disconnecting go to ConnectHandler, registration calls to RegistrationProcessHandler, metadata
 * and profile publishing to PublishMetaDataHandler, and event sending and queue processing to
 * SendEventHandler. The class keeps no state of its own beyond those handlers and a disposed flag.
 * When the registration handler reports completion, the connector first tells the send handler
 * that the registered device set changed and then re-raises the event with itself as sender. The
 * handlers come from the internal constructor, which subscribes to the registration handler at
 * once.
 */
using System;
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.ProcessHandler;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Health;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Json;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure
{
    public class AgentToCloudConnectorAzureImpl : IAgentToCloudConnector
    {
        private readonly SendEventHandler sendEventHandler;
        private readonly RegistrationProcessHandler registrationProcessHandler;
        private readonly PublishMetaDataHandler metaDataHandler;
        private readonly ConnectHandler connectHandler;

        /// <summary>
        /// Starts with an empty handler, so raising the event with no subscribers still calls a
        /// delegate rather than a null reference.
        /// </summary>
        public event EventHandler<List<string>> DeviceRegistrationCompleted = (d, e) => { };

        internal AgentToCloudConnectorAzureImpl(SendEventHandler sendEventHandler, RegistrationProcessHandler registrationProcessHandler, PublishMetaDataHandler publishMetaDataHandler, ConnectHandler connectHandler)
        {
            this.sendEventHandler = sendEventHandler;
            this.registrationProcessHandler = registrationProcessHandler;
            this.metaDataHandler = publishMetaDataHandler;
            this.connectHandler = connectHandler;

            // Subscribing here means completion events are relayed from construction on; a null
            // registration handler throws at this point.
            registrationProcessHandler.DeviceRegistrationCompleted += RegistrationProcessHandler_OnDeviceRegistrationCompleted;
        }

        /// <summary>
        /// Both health providers are read from the send handler on each access, exposing its
        /// priority message queue and its statistics.
        /// </summary>
        internal IHealthStatusProvider MessageQueueStatusProvider => this.sendEventHandler.PriorityMessageQueue;
        internal IHealthStatusProvider SendEventStatisticsProvider => this.sendEventHandler.Statistics;

        public void Connect(Gateway gateway)
        {
            this.connectHandler.HandleConnect(gateway);
        }

        public void Connect(Chamber chamber)
        {
            this.connectHandler.HandleConnect(chamber);
        }

        public void Disconnect(Gateway gateway)
        {
            this.connectHandler.HandleDisconnect(gateway);
        }

        public void Disconnect(Chamber chamber)
        {
            this.connectHandler.HandleDisconnect(chamber);
        }

        public void Register(Chamber chamber)
        {
            this.registrationProcessHandler.HandleChamberAdded(chamber);
        }

        public void RegisterAll(string gatewayDeviceId, List<Chamber> chambers)
        {
            this.registrationProcessHandler.HandleRegisterDevices(gatewayDeviceId, chambers);
        }

        public void Unregister(Chamber chamber)
        {
            this.registrationProcessHandler.HandleChamberRemoved(chamber);
        }

        public void ReportRegisteredDevices(string gatewayDeviceId, List<Chamber> allChambers) => this.registrationProcessHandler.HandleReportRegisteredDevices(gatewayDeviceId, allChambers);

        private void RegistrationProcessHandler_OnDeviceRegistrationCompleted(object sender, List<string> registeredDevicesOnCloud)
        {
            // Runs before the event is re-raised, so any subscriber of DeviceRegistrationCompleted
            // is invoked only after this call returns.
            this.sendEventHandler.OnRegisteredDevicesChanged();
            this.DeviceRegistrationCompleted?.Invoke(this, registeredDevicesOnCloud);
        }

        public void PublishMetaData(Gateway gateway)
        {
            this.metaDataHandler.HandlePublishMetaData(gateway);
        }

        public void PublishMetaData(Chamber chamber)
        {
            this.metaDataHandler.HandlePublishMetaData(chamber);
        }

        public void PublishProfiles(Chamber chamber)
        {
            this.metaDataHandler.HandlePublishProfiles(chamber);
        }

        public void ProcessEventQueue()
        {
            this.sendEventHandler?.ProcessUnsentEventsIfPossible(true);
        }

        public void SendTelemetryDataSet(Chamber chamber, TelemetryDataSet telemetryDataSet)
        {
            this.sendEventHandler.HandleSendTelemetryDataSet(chamber, telemetryDataSet);
        }

        public void SendError(Chamber chamber, Error error)
        {
            this.sendEventHandler.HandleSendError(chamber, error);
        }

        public void SendModeAndState(Chamber chamber, ModeAndState modeAndState)
        {
            this.sendEventHandler.HandleSendModeAndState(chamber, modeAndState);
        }

        #region IDisposable Support
        /// <summary>
        /// Set on the first Dispose call, so later calls skip all cleanup.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // With disposing false only the flag is set; the send handler is the only handler
                // disposed here, and the other three are left alone.
                if (disposing)
                {
                    this.sendEventHandler?.Dispose();
                }

                disposedValue = true;
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
