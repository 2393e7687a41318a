/*
 * Opens and closes hub links for gateways and chambers through the shared client cache. A connect
 * obtains or creates the cached client and opens it; any failure while opening is translated into
 * the agent's exception type for that device id. A disconnect disposes the client and drops it
 * from the cache, so the next connect starts with a new client.
 */
using System;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.ProcessHandler
{
    /// <summary>
    /// Opens and closes the devices' links to the hub.
    /// </summary>
    internal class ConnectHandler : ProcessHandlerBase
    {
        private readonly AzureExceptionTranslator exceptionTranslator = new AzureExceptionTranslator();

        public ConnectHandler(AzureDeviceClientCache deviceClientCache, Logger logger) : base(deviceClientCache, logger) { }

        internal void HandleConnect(Gateway gateway)
        {
            // An unknown gateway throws GatewayNotRegisteredException from the cache before any
            // open is attempted.
            Open(deviceClientCache.GetOrCreateGateway(gateway.DeviceId), gateway.DeviceId);
        }

        /// <summary>
        /// A chamber without a token is connected once its registration completes.
        /// </summary>
        internal void HandleConnect(Chamber chamber)
        {
            // Checked first because GetOrCreateChamber would throw for an unregistered chamber;
            // here that case is only logged at Debug level.
            if (!deviceClientCache.IsDeviceRegistered(chamber.DeviceId))
            {
                logger.Log(AgentLogTopics.PlatformConnection, LogLevel.Debug, "Connecting chamber " + chamber.DeviceId + " not possible. Chamber not registered.");
                return;
            }
            Open(deviceClientCache.GetOrCreateChamber(chamber.GatewayDeviceId, chamber.DeviceId), chamber.DeviceId);
        }

        internal void HandleDisconnect(Gateway gateway)
        {
            deviceClientCache.CloseGateway(gateway.DeviceId);
        }

        internal void HandleDisconnect(Chamber chamber)
        {
            deviceClientCache.CloseChamber(chamber.DeviceId);
        }

        private void Open(AzureDeviceClientWrapper client, string deviceId)
        {
            try
            {
                client.Open();
            }
            catch (Exception e)
            {
                // Every exception from Open, whatever its type, leaves as the translator's result,
                // carrying the device id.
                throw exceptionTranslator.TranslateToAgentException(e, deviceId);
            }
        }
    }
}
