using System.Threading;
using Microsoft.Azure.Devices.Client;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.RegisteredDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure
{
    /// <summary>
    /// The gateway's client: it also answers the direct methods the cloud invokes on the gateway.
    /// </summary>
    internal class AzureGatewayClientWrapper : AzureDeviceClientWrapper
    {
        public AzureGatewayClientWrapper(RegisteredGateway registeredGateway, Logger logger)
            : base(registeredGateway, registeredGateway.HostName, logger)
        {
        }

        /// <summary>
        /// Replaces the handler of the method; waits for the registration until it is cancelled.
        /// </summary>
        internal void RegisterResponseToMethod(string methodName, MethodCallback methodHandler, CancellationToken cancellationToken)
        {
            deviceClient.SetMethodHandlerAsync(methodName, methodHandler, null).Wait(cancellationToken);
        }
    }
}
