namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents
{
    /// <summary>
    /// Numbers are part of the incident keys' text, so existing values must not change. 1xx are
    /// start-up steps, 2xx warnings and 3xx errors.
    /// </summary>
    public enum AgentIncidentCode
    {
        STARTUP_CONNECTING_TO_DEVICES = 100,
        STARTUP_REGISTERING_DEVICES = 101,
        STARTUP_CONNECTING_TO_CLOUD = 102,
        STARTUP_SENDING_METADATA_TO_CLOUD = 103,
        STARTUP_STARTING_SERVICES = 104,
        STARTUP_PROCESS_EVENT_QUEUE = 105,

        CHAMBER_NOT_SUPPORTED = 200,
        CHAMBER_SERIAL_NOT_SUPPORTED = 201,
        CHAMBER_SERIAL_CONFLICT = 202,
        MESSAGE_QUEUE_IS_HIGH = 203,

        SIMPATI_IS_DISCONNECTED = 300,
        GATEWAY_NOT_REGISTERED = 301,
        CHAMBER_NOT_REGISTERED = 302,
        CLOUD_IS_DISCONNECTED = 303,
        ALLOWED_MESSAGES_EXCEEDED = 304,
        ALLOWED_DEVICES_EXCEEDED = 305,
        DEVICE_WAS_DISABLED = 306,
        OTHER_CLOUD_COMMUNICATION_ERROR = 307
    }
}
