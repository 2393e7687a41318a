using System;
using Microsoft.Azure.Devices.Client;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents.Exceptions;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure
{
    /// <summary>
    /// Turns what the IoT Hub client throws into the agent's incidents.
    /// </summary>
    internal class AzureExceptionTranslator
    {
        /// <summary>
        /// An unreachable hub (or a send that timed out) means a disconnected cloud; agent exceptions
        /// pass unchanged; anything else is another cloud communication error of the device.
        /// </summary>
        internal AgentException TranslateToAgentException(Exception exception, string deviceId)
        {
            if (exception is AggregateException aggregate && aggregate.InnerExceptions.Count == 1)
                exception = aggregate.InnerException;

            switch (exception)
            {
                case AgentException agentException:
                    return agentException;
                case IotHubCommunicationException _:
                case TimeoutException _:
                    return new CloudIsDisconnectedException(exception);
                default:
                    return new OtherCloudCommunicationErrorException(deviceId, exception);
            }
        }
    }
}
