/*
 * Wraps one Azure IoT Hub DeviceClient for a registered device. The client authenticates with a
 * SharedAccessSignature connection string built from the hub host name and the device's id and
 * token. The client is built in the constructor but only connects when Open is called. Link status
 * changes are logged and re-raised as DeviceConnectionChangedArgs, with the device id and a
 * connected flag. Closes made by this side through Dispose are not re-raised.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Devices.Client;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.RegisteredDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure
{
    /// <summary>
    /// One registered device's client of the IoT Hub, built from the device's id and token and the
    /// hub's host name.
    /// </summary>
    internal class AzureDeviceClientWrapper : IDisposable
    {
        /// <summary>
        /// Protected so derived wrappers can reach the same hub client.
        /// </summary>
        protected readonly DeviceClient deviceClient;
        private readonly Logger logger;

        /// <summary>
        /// Leaves deviceClient and RegisteredDevice unset; the null-conditional in Dispose is what
        /// keeps disposing such an instance from throwing.
        /// </summary>
        internal AzureDeviceClientWrapper()
        {
        }

        public AzureDeviceClientWrapper(RegisteredDevice registeredDevice, string hostName, Logger logger)
        {
            RegisteredDevice = registeredDevice;
            this.logger = logger;
            // The token goes in as the SharedAccessSignature value itself;
            // AzureConstants.TRANSPORT_TYPE picks the protocol for every device.
            deviceClient = DeviceClient.CreateFromConnectionString(
                $"HostName={hostName};DeviceId={registeredDevice.DeviceId};SharedAccessSignature={registeredDevice.Token}", AzureConstants.TRANSPORT_TYPE);
            deviceClient.SetConnectionStatusChangesHandler(OnConnectionStatusChanged);
        }

        internal RegisteredDevice RegisteredDevice { get; private set; }

        /// <summary>
        /// Raised when the link to the hub is made or lost; not when this client is closed.
        /// </summary>
        internal event EventHandler<DeviceConnectionChangedArgs> ConnectionChanged;

        internal void Open()
        {
            // Blocks the calling thread until the hub accepts or rejects the connection; failures
            // surface as the SDK's exceptions.
            deviceClient.OpenAsync().GetAwaiter().GetResult();
        }

        internal Task SendEventAsync(Message message)
        {
            return deviceClient.SendEventAsync(message);
        }

        internal Task SendEventAsync(Message message, CancellationToken cancellationToken)
        {
            return deviceClient.SendEventAsync(message, cancellationToken);
        }

        private void OnConnectionStatusChanged(ConnectionStatus status, ConnectionStatusChangeReason reason)
        {
            logger.Log(AgentLogTopics.PlatformConnection, LogLevel.Debug, $"Connection of {RegisteredDevice.DeviceId}: {status} ({reason}).");
            // Client_Close is the reason reported when this side closes the client, so disposing a
            // client never reports a lost link.
            if (reason != ConnectionStatusChangeReason.Client_Close)
            {
                // Any status other than Connected, such as Disconnected_Retrying or Disabled, is
                // reported as disconnected.
                ConnectionChanged?.Invoke(this, new DeviceConnectionChangedArgs(RegisteredDevice.DeviceId, status == ConnectionStatus.Connected));
            }
        }

        public void Dispose()
        {
            deviceClient?.Dispose();
        }
    }
}
