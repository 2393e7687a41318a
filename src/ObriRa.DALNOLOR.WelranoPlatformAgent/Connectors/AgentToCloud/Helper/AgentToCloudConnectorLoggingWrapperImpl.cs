/*
 * Wraps another connector and logs each call at Debug level before forwarding it unchanged,
 * tagging messages by topic: connection, registration, metadata, events, recordings, message queue
 * and agent-to-cloud. Connect, Disconnect, ProcessEventQueue and Dispose log both before and after
 * the forwarded call, and the rest log only before it. There is no try or catch, so when the
 * wrapped call throws, the exception passes through and the closing message is not written. The
 * wrapped connector's DeviceRegistrationCompleted is subscribed in the constructor and re-raised
 * with the wrapper as sender, so subscribers never see the inner connector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Helper
{
    internal class AgentToCloudConnectorLoggingWrapperImpl : IAgentToCloudConnector
    {
        /// <summary>
        /// A single constant sets the level of every message in this class; changing it changes
        /// them all.
        /// </summary>
        private const LogLevel TheLogLevel = LogLevel.Debug;

        private readonly Logger logger;
        private readonly IAgentToCloudConnector realConnector;

        /// <summary>
        /// Gives internal code access to the wrapped connector, bypassing the logging.
        /// </summary>
        internal IAgentToCloudConnector RealConnector => realConnector;

        public event EventHandler<List<string>> DeviceRegistrationCompleted;
        /// <summary>
        /// Both accessors discard the handler, so subscribing to this event or the next one has no
        /// effect and no handler is ever called.
        /// </summary>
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

        public AgentToCloudConnectorLoggingWrapperImpl(IAgentToCloudConnector realConnector, Logger logger)
        {
            this.realConnector = realConnector;
            this.logger = logger;
            realConnector.DeviceRegistrationCompleted += RealConnector_DeviceRegistrationCompleted;
        }

        /// <summary>
        /// Re-raised only if someone subscribed to the wrapper; the list from the inner connector
        /// is passed on as is.
        /// </summary>
        private void RealConnector_DeviceRegistrationCompleted(object sender, List<string> registeredDevicesOnCloud)
        {
            this.DeviceRegistrationCompleted?.Invoke(this, registeredDevicesOnCloud);
        }

        public void Connect(Gateway gateway)
        {
            // DeviceId is read before forwarding, so a null gateway fails here with a
            // NullReferenceException and never reaches the wrapped connector; the same holds for
            // every method that logs a device id.
            logger.Log(AgentLogTopics.PlatformConnection, TheLogLevel, "Connecting gateway " + gateway.DeviceId + "...");
            realConnector.Connect(gateway);
            logger.Log(AgentLogTopics.PlatformConnection, TheLogLevel, "Gateway " + gateway.DeviceId + " connected.");
        }

        public void Connect(Chamber chamber)
        {
            logger.Log(AgentLogTopics.PlatformConnection, TheLogLevel, "Connecting chamber " + chamber.DeviceId + "...");
            realConnector.Connect(chamber);
            logger.Log(AgentLogTopics.PlatformConnection, TheLogLevel, "Chamber " + chamber.DeviceId + " connected.");
        }

        public void Disconnect(Gateway gateway)
        {
            logger.Log(AgentLogTopics.PlatformConnection, TheLogLevel, "Disconnecting gateway " + gateway.DeviceId + "...");
            realConnector.Disconnect(gateway);
            logger.Log(AgentLogTopics.PlatformConnection, TheLogLevel, "Gateway " + gateway.DeviceId + " disconnected.");
        }

        public void Disconnect(Chamber chamber)
        {
            logger.Log(AgentLogTopics.PlatformConnection, TheLogLevel, "Disconnecting chamber " + chamber.DeviceId + "...");
            realConnector.Disconnect(chamber);
            logger.Log(AgentLogTopics.PlatformConnection, TheLogLevel, "Chamber " + chamber.DeviceId + " disconnected.");
        }

        public void Register(Chamber chamber)
        {
            logger.Log(AgentLogTopics.D2CRegistration, TheLogLevel, "Registering chamber " + chamber.DeviceId + ".");
            realConnector.Register(chamber);
        }

        public void Unregister(Chamber chamber)
        {
            logger.Log(AgentLogTopics.D2CRegistration, TheLogLevel, "Unregistering chamber " + chamber.DeviceId + ".");
            realConnector.Unregister(chamber);
        }

        public void RegisterAll(string gatewayDeviceId, List<Chamber> chambers)
        {
            // The chamber ids are joined into one message by CollectionUtils.JoinList; a null list
            // throws in Select before anything is forwarded.
            logger.Log(AgentLogTopics.D2CRegistration, TheLogLevel, "Registering multiple chambers: " + CollectionUtils.JoinList(chambers.Select(chmb => chmb.DeviceId)));
            realConnector.RegisterAll(gatewayDeviceId, chambers);
        }

        public void ReportRegisteredDevices(string gatewayDeviceId, List<Chamber> allChambers)
        {
            logger.Log(AgentLogTopics.D2CRegistration, TheLogLevel, "Report registered devices: " + CollectionUtils.JoinList(allChambers.Select(chmb => chmb.DeviceId)));
            realConnector.ReportRegisteredDevices(gatewayDeviceId, allChambers);
        }

        public void PublishMetaData(Gateway gateway)
        {
            logger.Log(AgentLogTopics.D2CMetadata, TheLogLevel, "Sending metadata for gateway " + gateway.DeviceId + ".");
            realConnector.PublishMetaData(gateway);
        }

        public void PublishMetaData(Chamber chamber)
        {
            logger.Log(AgentLogTopics.D2CMetadata, TheLogLevel, "Sending metadata for chamber " + chamber.DeviceId + ".");
            realConnector.PublishMetaData(chamber);
        }

        public void PublishProfiles(Chamber chamber)
        {
            logger.Log(AgentLogTopics.D2CMetadata, TheLogLevel, "Sending profile data for chamber " + chamber.DeviceId + ".");
            realConnector.PublishProfiles(chamber);
        }

        public void SendError(Chamber chamber, Error error)
        {
            logger.Log(AgentLogTopics.D2CEvents, TheLogLevel, "Send error for chamber " + chamber.DeviceId + ".");
            realConnector.SendError(chamber, error);
        }

        public void SendModeAndState(Chamber chamber, ModeAndState modeAndState)
        {
            logger.Log(AgentLogTopics.D2CEvents, TheLogLevel, "Send mode and state for chamber " + chamber.DeviceId + ".");
            realConnector.SendModeAndState(chamber, modeAndState);
        }

        public void SendTelemetryDataSet(Chamber chamber, TelemetryDataSet telemetryDataSet)
        {
            // Telemetry is logged under the recordings topic, not the events topic used for errors
            // and mode-and-state.
            logger.Log(AgentLogTopics.D2CRecordings, TheLogLevel, "Send telemetry for chamber " + chamber.DeviceId + ".");
            realConnector.SendTelemetryDataSet(chamber, telemetryDataSet);
        }

        /// <summary>
        /// The closing message means only that the wrapped call returned, not that any event was
        /// sent.
        /// </summary>
        public void ProcessEventQueue()
        {
            logger.Log(AgentLogTopics.PriorityMessageQueue, TheLogLevel, "Processing event queue...");
            realConnector.ProcessEventQueue();
            logger.Log(AgentLogTopics.PriorityMessageQueue, TheLogLevel, "Event queue processed.");
        }

        /// <summary>
        /// Dispose is not guarded, so each call logs and forwards again; the wrapped connector
        /// decides whether repeated disposal is harmless.
        /// </summary>
        public void Dispose()
        {
            logger.Log(AgentLogTopics.Agent2Cloud, TheLogLevel, "Disposing cloud connector...");
            realConnector.Dispose();
            logger.Log(AgentLogTopics.Agent2Cloud, TheLogLevel, "Cloud connector disposed.");
        }
    }
}
