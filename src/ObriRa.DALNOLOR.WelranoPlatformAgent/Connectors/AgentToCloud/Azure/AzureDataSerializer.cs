/*
 * Turns chamber telemetry, chamber errors and mode/state changes into JSON bodies for the hub.
 * Every body starts with the gateway's tenant id and the chamber's registered device id, followed
 * by a Timestamp and the payload. The anonymous-type member names become the JSON property names.
 */
using System;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.RegisteredDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Json;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure
{
    /// <summary>
    /// Each body names the tenant, the chamber's device id on the hub and the time it tells of.
    /// </summary>
    internal class AzureDataSerializer : IDataSerializer
    {
        private readonly IJsonConverter jsonConverter;

        public AzureDataSerializer(IJsonConverter jsonConverter)
        {
            this.jsonConverter = jsonConverter;
        }

        public string SerializeTelemetryData(RegisteredGateway gateway, RegisteredChamber chamber, Chamber chamberData, TelemetryDataSet telemetryDataSet)
        {
            // Timestamp is when the chamber's data was last refreshed; only when DataRefreshedAt
            // is null does the send time (UTC now) stand in for it.
            return jsonConverter.Serialize(new
            {
                gateway.TenantId,
                chamber.DeviceId,
                Timestamp = chamberData.DataRefreshedAt ?? DateTime.UtcNow,
                telemetryDataSet.Measurements
            });
        }

        public string SerializeError(RegisteredGateway gateway, RegisteredChamber chamber, Error error)
        {
            // Severity and Source are written as their enum names rather than numbers, and the
            // error's own UTC timestamp is used, not the time of sending.
            return jsonConverter.Serialize(new
            {
                gateway.TenantId,
                chamber.DeviceId,
                Timestamp = error.TimestampUtc,
                Error = new { error.Id, error.Text, Severity = error.Severity.ToString(), Source = error.Source.ToString(), error.Resolved }
            });
        }

        public string SerializeModeAndState(RegisteredGateway gateway, RegisteredChamber chamber, ModeAndState modeAndState)
        {
            // Mode and state carry no time of their own, so the timestamp is the moment of
            // serialization.
            return jsonConverter.Serialize(new
            {
                gateway.TenantId,
                chamber.DeviceId,
                Timestamp = DateTime.UtcNow,
                modeAndState.Mode,
                modeAndState.State
            });
        }
    }
}
