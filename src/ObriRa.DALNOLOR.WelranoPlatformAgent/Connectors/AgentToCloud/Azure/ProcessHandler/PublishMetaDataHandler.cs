/*
 * Sends device-to-cloud metadata messages: gateway metadata (serial number and versions), chamber
 * metadata (name and chamber type) and chamber profile descriptions. Each message carries the
 * tenant id taken from the gateway's registration and the current UTC time. Sending starts on the
 * device's own cached client and does not wait for completion. Each message gets a debug id
 * property that also appears in the log, and a failed send is logged as a warning under the same
 * id.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Azure.Devices.Client;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.JsonObjects;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.Profiles;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.RegisteredDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.ProcessHandler
{
    /// <summary>
    /// Sends the gateway's and the chambers' metadata and the chambers' profiles, each from the
    /// device's own client. Nothing is sent for a chamber without a token.
    /// </summary>
    internal class PublishMetaDataHandler : ProcessHandlerBase
    {
        public PublishMetaDataHandler(AzureDeviceClientCache deviceClientCache, Logger logger) : base(deviceClientCache, logger) { }

        internal void HandlePublishMetaData(Gateway gateway)
        {
            // GetOrCreateGateway only creates the client; the send relies on the SDK to deliver
            // whether or not the link was opened before.
            AzureGatewayClientWrapper gatewayClient = deviceClientCache.GetOrCreateGateway(gateway.DeviceId);
            var metaData = new GatewayMetaData(gateway.SerialNumber.Value, new VersionDescriptions(gateway.Versions));
            Send(gatewayClient, new GatewayMetaDataMessage(GetTenantId(gatewayClient), DateTime.UtcNow, metaData).ToMessage());
        }

        internal void HandlePublishMetaData(Chamber chamber)
        {
            // The gateway is looked up even for an unregistered chamber, because the tenant id
            // comes from it; an unknown gateway throws here before the registration check.
            AzureGatewayClientWrapper gatewayClient = deviceClientCache.GetOrCreateGateway(chamber.GatewayDeviceId);
            if (!IsRegistered(chamber, "metadata"))
                return;
            var metaData = new ChamberMetaData(chamber.Name, chamber.ChamberTypeName);
            Send(deviceClientCache.GetOrCreateChamber(chamber.GatewayDeviceId, chamber.DeviceId),
                new ChamberMetaDataMessage(GetTenantId(gatewayClient), DateTime.UtcNow, metaData).ToMessage());
        }

        internal void HandlePublishProfiles(Chamber chamber)
        {
            AzureGatewayClientWrapper gatewayClient = deviceClientCache.GetOrCreateGateway(chamber.GatewayDeviceId);
            if (!IsRegistered(chamber, "profiles"))
                return;
            // Profiles are keyed by UniqueId, so two profiles sharing one UniqueId make
            // ToDictionary throw ArgumentException and nothing is sent.
            var profiles = chamber.Profiles.ToDictionary(profile => profile.UniqueId, Describe);
            Send(deviceClientCache.GetOrCreateChamber(chamber.GatewayDeviceId, chamber.DeviceId),
                new ChamberProfilesMessage(GetTenantId(gatewayClient), DateTime.UtcNow, profiles).ToMessage());
        }

        /// <summary>
        /// The type checks run one after the other, so a profile matching more than one type gets
        /// every matching group of fields, and a later match overwrites Default, InputMin and
        /// InputMax set by an earlier one.
        /// </summary>
        private static ProfileDescription Describe(Profile profile)
        {
            var description = new ProfileDescription { Type = profile.GetTypeAcronym(), Name = profile.Name };
            if (profile is ProfileWithUnit withUnit)
            {
                description.Unit = withUnit.Unit;
                description.Scale = withUnit.Scale;
            }
            if (profile is SetValueProfile setValue)
            {
                description.Default = setValue.Default;
                description.InputMin = setValue.InputMin;
                description.InputMax = setValue.InputMax;
            }
            if (profile is ControlledValueProfile controlledValue)
            {
                description.Default = controlledValue.Default;
                description.InputMin = controlledValue.InputMin;
                description.InputMax = controlledValue.InputMax;
                description.Incr = controlledValue.Incr;
                description.Decr = controlledValue.Decr;
            }
            return description;
        }

        private bool IsRegistered(Chamber chamber, string what)
        {
            if (deviceClientCache.IsDeviceRegistered(chamber.DeviceId))
                return true;
            logger.Log(AgentLogTopics.D2CMetadata, LogLevel.Debug, "Sending " + what + " not possible. Chamber " + chamber.DeviceId + " not registered.");
            return false;
        }

        private static string GetTenantId(AzureGatewayClientWrapper gatewayClient)
        {
            return (gatewayClient.RegisteredDevice as RegisteredGateway).TenantId;
        }

        private void Send(AzureDeviceClientWrapper client, Message message)
        {
            // The id goes into a message property and into the log line, so a warning about a
            // failed send can be matched to the logged body.
            long debugMessageId = GetNextDebugMessageId();
            message.Properties.Add("debugMsgId", debugMessageId.ToString());
            // Only the first 200 characters of the body are logged.
            logger.LogTruncated(AgentLogTopics.D2CMetadata, LogLevel.Debug, $"MsgId: {debugMessageId}, Msg: {MessageUtils.MessageEncoding.GetString(MessageUtils.GetMessageBody(message))}", 200);
            // Nothing waits for the send; only a faulted task is logged, with the first inner
            // exception's message, while a cancelled send leaves no log entry.
            client.SendEventAsync(message).ContinueWith(task =>
                logger.Log(AgentLogTopics.D2CMetadata, LogLevel.Warn, $"Message {debugMessageId} not sent: {task.Exception.InnerException.Message}"),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
