// Stand-in for the Azure IoT Hub itself, in process: it records each event it receives as one JSON line in
// iothub-events.log, answers a chamber token request by calling the gateway's setChamberConnections method,
// and is offline (sends fail, links report the loss) while a file named iothub-offline exists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Azure.Devices.Client
{
    public static class IotHubStandIn
    {
        public const string EventLogFileName = "iothub-events.log";
        public const string OfflineFileName = "iothub-offline";

        private static readonly object sync = new object();
        private static readonly List<DeviceClient> openClients = new List<DeviceClient>();
        private static bool wasOnline = true;
        /// <summary>
        /// Link changes are noticed here only by polling the offline file once a second, while the
        /// real device SDK reports connection status changes from its actual link to the hub.
        /// </summary>
        private static readonly Timer offlineWatch = new Timer(_ => ReportOnlineChange(), null, 1000, 1000);

        /// <summary>
        /// Folder of the event log and of the offline switch; empty means the working folder.
        /// </summary>
        public static string Folder { get; set; } = "";

        public static bool IsOnline => !File.Exists(Path.Combine(Folder, OfflineFileName));

        internal static void ThrowIfOffline()
        {
            if (!IsOnline)
                throw new IotHubCommunicationException("The IoT Hub cannot be reached.");
        }

        internal static void Attach(DeviceClient client)
        {
            lock (sync) openClients.Add(client);
        }

        internal static void Detach(DeviceClient client)
        {
            lock (sync) openClients.Remove(client);
        }

        internal static void Receive(DeviceClient sender, Message message)
        {
            // While offline, a send fails at once here. The real device client first retries under
            // its retry policy before it gives up.
            ThrowIfOffline();
            string body = Encoding.UTF8.GetString(message.GetBytes());
            Record(sender.DeviceId, null, message.Properties, body);
            if (message.Properties.TryGetValue("type", out string type) && type == "chamber-token-request")
            {
                Task.Run(() => AnswerTokenRequest(sender, body));
            }
        }

        /// <summary>
        /// Gives each chamber asked for a device id and a new token.
        /// </summary>
        private static void AnswerTokenRequest(DeviceClient gateway, string requestBody)
        {
            var request = JsonNode.Parse(requestBody);
            var chambers = new JsonObject();
            foreach (var chamber in request["chambers"].AsArray())
            {
                string id = chamber.GetValue<string>();
                chambers[id] = new JsonObject { ["deviceId"] = id, ["token"] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24)) };
            }
            string answer = new JsonObject { ["correlationId"] = request["correlationId"]?.GetValue<string>(), ["chambers"] = chambers }.ToJsonString();
            Record(gateway.DeviceId, "setChamberConnections", null, answer);
            gateway.InvokeMethod("setChamberConnections", Encoding.UTF8.GetBytes(answer));
        }

        private static void Record(string deviceId, string method, IDictionary<string, string> properties, string body)
        {
            JsonNode bodyNode;
            try
            {
                bodyNode = JsonNode.Parse(body);
            }
            catch (JsonException)
            {
                bodyNode = JsonValue.Create(body);
            }
            var line = new JsonObject { ["time"] = DateTime.UtcNow.ToString("o"), ["deviceId"] = deviceId };
            if (method != null) line["method"] = method;
            if (properties != null) line["properties"] = new JsonObject(properties.Select(p => KeyValuePair.Create(p.Key, (JsonNode)JsonValue.Create(p.Value))));
            line["body"] = bodyNode;
            lock (sync)
            {
                File.AppendAllText(Path.Combine(Folder, EventLogFileName), line.ToJsonString() + Environment.NewLine);
            }
        }

        private static void ReportOnlineChange()
        {
            bool online = IsOnline;
            List<DeviceClient> clients;
            lock (sync)
            {
                if (online == wasOnline) return;
                wasOnline = online;
                clients = openClients.ToList();
            }
            foreach (var client in clients)
            {
                if (online)
                    client.ReportStatus(ConnectionStatus.Connected, ConnectionStatusChangeReason.Connection_Ok);
                else
                    client.ReportStatus(ConnectionStatus.Disconnected_Retrying, ConnectionStatusChangeReason.Communication_Error);
            }
        }
    }
}
