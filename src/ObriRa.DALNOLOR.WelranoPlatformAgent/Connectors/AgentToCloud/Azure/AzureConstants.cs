/*
 * Azure device client settings: AMQP over TCP only, 60 second registration and 120 second
 * operation timeouts.
 */
using Microsoft.Azure.Devices.Client;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure
{
    class AzureConstants
    {
        internal const TransportType TRANSPORT_TYPE = TransportType.Amqp_Tcp_Only;
        internal const int REGISTER_DEVICE_TIMEOUT_MS = 60000;
        internal const uint OPERATION_TIMEOUT_MS = 120000;
    }
}
