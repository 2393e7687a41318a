// Stand-in for the Azure IoT device SDK's DeviceClient, TransportType, connection status types and handler
// delegates. Written from the agent's calls only; it talks to the in-process IotHubStandIn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Azure.Devices.Client
{
    public enum TransportType
    {
        Amqp_Tcp_Only
    }

    public enum ConnectionStatus
    {
        Connected,
        Disconnected_Retrying,
        Disabled
    }

    public enum ConnectionStatusChangeReason
    {
        Connection_Ok,
        Communication_Error,
        Client_Close
    }

    public delegate Task<MethodResponse> MethodCallback(MethodRequest methodRequest, object userContext);

    public delegate void ConnectionStatusChangesHandler(ConnectionStatus status, ConnectionStatusChangeReason reason);

    /// <summary>
    /// One device's link to the hub. It opens on first use and reports each change of its link.
    /// </summary>
    public sealed class DeviceClient : IDisposable
    {
        private readonly Dictionary<string, Tuple<MethodCallback, object>> methodHandlers = new Dictionary<string, Tuple<MethodCallback, object>>();
        private ConnectionStatusChangesHandler statusHandler;
        private bool open;

        private DeviceClient(string deviceId)
        {
            DeviceId = deviceId;
        }

        internal string DeviceId { get; }

        /// <summary>
        /// Takes "HostName=...;DeviceId=...;SharedAccessSignature=...".
        /// </summary>
        public static DeviceClient CreateFromConnectionString(string connectionString, TransportType transportType)
        {
            var parts = connectionString.Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Split('=', 2))
                .ToDictionary(pair => pair[0].Trim(), pair => pair.Length > 1 ? pair[1].Trim() : "");
            // Unlike the SDK, which also takes a SharedAccessKey in place of a signature, this
            // stub throws unless HostName, DeviceId and SharedAccessSignature are all present and
            // non-empty; the transport type is ignored.
            foreach (var key in new[] { "HostName", "DeviceId", "SharedAccessSignature" })
            {
                if (!parts.TryGetValue(key, out string value) || value.Length == 0)
                    throw new ArgumentException($"The connection string has no {key}.", nameof(connectionString));
            }
            return new DeviceClient(parts["DeviceId"]);
        }

        public void SetConnectionStatusChangesHandler(ConnectionStatusChangesHandler handler)
        {
            statusHandler = handler;
        }

        public Task SetMethodHandlerAsync(string methodName, MethodCallback methodHandler, object userContext)
        {
            lock (methodHandlers)
            {
                // A null handler is stored and later invoked as if present, whereas the SDK
                // removes the method's handler when given null.
                methodHandlers[methodName] = Tuple.Create(methodHandler, userContext);
            }
            return Task.CompletedTask;
        }

        public Task OpenAsync()
        {
            return Task.Run(Open);
        }

        public Task SendEventAsync(Message message)
        {
            return SendEventAsync(message, CancellationToken.None);
        }

        public Task SendEventAsync(Message message, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                Open();
                cancellationToken.ThrowIfCancellationRequested();
                IotHubStandIn.Receive(this, message);
            }, cancellationToken);
        }

        public void Dispose()
        {
            if (!open) return;
            open = false;
            IotHubStandIn.Detach(this);
            ReportStatus(ConnectionStatus.Disabled, ConnectionStatusChangeReason.Client_Close);
        }

        private void Open()
        {
            IotHubStandIn.ThrowIfOffline();
            if (open) return;
            open = true;
            IotHubStandIn.Attach(this);
            ReportStatus(ConnectionStatus.Connected, ConnectionStatusChangeReason.Connection_Ok);
        }

        internal void ReportStatus(ConnectionStatus status, ConnectionStatusChangeReason reason)
        {
            statusHandler?.Invoke(status, reason);
        }

        /// <summary>
        /// Calls the handler the device set for the method; 501 when it set none.
        /// </summary>
        internal Task<MethodResponse> InvokeMethod(string methodName, byte[] data)
        {
            Tuple<MethodCallback, object> handler;
            lock (methodHandlers)
            {
                if (!methodHandlers.TryGetValue(methodName, out handler))
                    return Task.FromResult(new MethodResponse(null, 501));
            }
            return handler.Item1(new MethodRequest(methodName, data), handler.Item2);
        }
    }
}
