namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure
{
    internal enum DeviceMessageType
    {
        Telemetry,
        /// <summary>
        /// Monitoring data sent at a fixed interval: plain telemetry.
        /// </summary>
        PeriodicTelemetry = Telemetry,
        RecordingTelemetry,
        StatusEvent,
        ErrorEvent
    }

    internal static class DeviceMessageTypeUtils
    {
        internal static string GetDeviceMessagePropertyName(DeviceMessageType messageType)
        {
            switch (messageType)
            {
                case DeviceMessageType.RecordingTelemetry:
                    return "recording";
                case DeviceMessageType.StatusEvent:
                    return "status-event";
                case DeviceMessageType.ErrorEvent:
                    return "error-event";
                default:
                    return "telemetry";
            }
        }

        /// <summary>
        /// Recordings and events must reach the cloud; monitoring data is replaced by the next one.
        /// </summary>
        internal static bool IsHighPriority(DeviceMessageType messageType)
        {
            return messageType != DeviceMessageType.Telemetry;
        }
    }
}
