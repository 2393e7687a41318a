/*
 * Asks the cloud, through the gateway client, for tokens for a gateway's chambers, and stores the
 * tokens it gets back as registered chambers in the shared device client cache. HandleChamberAdded
 * and HandleRegisterDevices each build a token request for the gateway's tenant and pass it to
 * GetSetChamberConnectionsResponse. That method registers a handler for the
 * "setChamberConnections" direct method, sends the request, and arms a 10-second timer that
 * resends it while no reply has come. The inTokenRequest flag links the timer and
 * OnSetChamberConnections; the reply clears the flag, stores each chamber's token and raises
 * DeviceRegistrationCompleted. HandleReportRegisteredDevices sends a chamber list without waiting
 * for a reply, and HandleChamberRemoved drops the chamber from the cache.
 */
using Microsoft.Azure.Devices.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.JsonObjects;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.RegisteredDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.ProcessHandler
{
    internal class RegistrationProcessHandler : ProcessHandlerBase
    {
        /// <summary>
        /// Starts with an empty handler, so raising it works before anyone subscribes.
        /// </summary>
        public event EventHandler<List<string>> DeviceRegistrationCompleted = (d, e) => { };

        /// <summary>
        /// True from the moment a token request goes out until any setChamberConnections call
        /// arrives. It is one flag for all requests, so a reply to any request clears it.
        /// </summary>
        private bool inTokenRequest;

        public RegistrationProcessHandler(AzureDeviceClientCache deviceClientCache, Logger logger) : base(deviceClientCache, logger) { }

        internal void HandleChamberAdded(Chamber chamber)
        {
            AzureGatewayClientWrapper gatewayClient = deviceClientCache.GetOrCreateGateway(chamber.GatewayDeviceId);
            // The gateway's registered device must be a RegisteredGateway; otherwise the as-cast
            // gives null and reading TenantId throws.
            string tenantId = (gatewayClient.RegisteredDevice as RegisteredGateway).TenantId;

            List<string> deviceIds = new List<string>() { chamber.DeviceId };
            string debugMsgId = GetNextDebugMessageId().ToString();

            ChamberTokenRequest tokenRequest = new ChamberTokenRequest(tenantId, DateTime.UtcNow, deviceIds, debugMsgId);
            Message message = tokenRequest.ToMessage();
            GetSetChamberConnectionsResponse(gatewayClient, message);
        }

        internal void HandleChamberRemoved(Chamber chamber)
        {
            deviceClientCache.Remove(chamber.DeviceId);
        }

        internal void HandleRegisterDevices(string gatewayDeviceId, List<Chamber> allChambers)
        {
            AzureGatewayClientWrapper gatewayClient = deviceClientCache.GetOrCreateGateway(gatewayDeviceId);
            string tenantId = (gatewayClient.RegisteredDevice as RegisteredGateway).TenantId;
            // All chambers of the gateway go into one request; for example, three chambers give
            // one message with three device IDs.
            List<string> deviceIds = allChambers.Select((chmb) => chmb.DeviceId).ToList();
            string debugMsgId = GetNextDebugMessageId().ToString();
            
            ChamberTokenRequest tokenRequest = new ChamberTokenRequest(tenantId, DateTime.UtcNow, deviceIds, debugMsgId);
            Message message = tokenRequest.ToMessage();
            GetSetChamberConnectionsResponse(gatewayClient, message);
        }

        private void GetSetChamberConnectionsResponse(AzureGatewayClientWrapper gatewayClient, Message message)
        {
            // Set before the timer starts and the message is sent. If it were set after the send,
            // a fast reply could clear it first and then be overwritten, which would cause a
            // needless resend.
            inTokenRequest = true;
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            // The timer is not cancelled when a reply arrives; it fires after 10 seconds in every
            // case, and HandleTimeout checks the flag.
            Task.Delay(10000).ContinueWith((t) =>
            {
                HandleTimeout(cancellationTokenSource, gatewayClient, message);
            });
            // Both the method registration and the send use this attempt's token, so a timeout can
            // cancel them before the next attempt registers again.
            gatewayClient.RegisterResponseToMethod("setChamberConnections", (request, context) => OnSetChamberConnections(request, context), cancellationTokenSource.Token);
            gatewayClient.SendEventAsync(message, cancellationTokenSource.Token);
        }

        private void HandleTimeout(CancellationTokenSource cancellationTokenSource, AzureGatewayClientWrapper gatewayClient, Message message)
        {
            if (inTokenRequest)
            {
                // Cancels this attempt and starts a new one with the same message object, which
                // arms its own 10-second timer. Retries repeat every 10 seconds until a reply
                // clears the flag.
                cancellationTokenSource.Cancel();
                logger.Log("D2CRegistration", LogLevel.Error, "Token request timed out. Sending another one.");
                GetSetChamberConnectionsResponse(gatewayClient, message);
            }
        }

        private Task<MethodResponse> OnSetChamberConnections(MethodRequest methodRequest, object userContext)
        {
            // Cleared first, so a timer that fires from now on does not resend.
            inTokenRequest = false;
            string jsonString = methodRequest.DataAsJson;
            SetChamberConnectionsResponse response = IotGatewayRoot.AzureJsonConverter.Deserialize<SetChamberConnectionsResponse>(jsonString);

            logger.Log("D2CRegistration", LogLevel.Debug, "Received chamber tokens for: " + CollectionUtils.JoinList(response.Chambers.Select((chmb) => chmb.Key)));
            foreach (var chamberConnection in response.Chambers)
            {
                // The dictionary key is used as the cache key; the value supplies the device ID
                // and token stored in the RegisteredChamber.
                RegisteredChamber registeredChamber = new RegisteredChamber(chamberConnection.Value.DeviceId, chamberConnection.Value.Token, chamberConnection.Key);
                deviceClientCache.SetRegisteredChamber(chamberConnection.Key, registeredChamber);
            }

            // Passes every ID the cache holds, not only those in this reply, and raises nothing
            // while the cache is empty.
            if (deviceClientCache.RegisteredDeviceIDs.Count > 0)
            {
                RaiseOnDevicesRegistered(deviceClientCache.RegisteredDeviceIDs);
            }

            // Acknowledges the call with status 200 and echoes the request payload back.
            return Task.FromResult(new MethodResponse(methodRequest.Data, 200));
        }

        private void RaiseOnDevicesRegistered(List<string> registeredDevicesOnCloud)
        {
            DeviceRegistrationCompleted?.Invoke(this, registeredDevicesOnCloud);
        }

        internal void HandleReportRegisteredDevices(string gatewayDeviceId, List<Chamber> allChambers)
        {
            AzureGatewayClientWrapper gatewayClient = deviceClientCache.GetOrCreateGateway(gatewayDeviceId);
            string tenantId = (gatewayClient.RegisteredDevice as RegisteredGateway).TenantId;
            List<string> deviceIds = allChambers.Select((chmb) => chmb.DeviceId).ToList();
            ChamberListSyncMessage listMessage = new ChamberListSyncMessage(tenantId, DateTime.UtcNow, deviceIds);
            Message message = listMessage.ToMessage();
            // Sent once: the task is not awaited, and there is no timer or retry as there is for
            // token requests.
            gatewayClient.SendEventAsync(message);
        }
    }
}
