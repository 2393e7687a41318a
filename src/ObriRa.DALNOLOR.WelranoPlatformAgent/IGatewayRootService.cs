using System.IO;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.RegisteredDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Health;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.IO;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent
{
    /// <summary>
    /// What the web console uses of the agent: its parts, start-up and shut-down, the gateway
    /// registration and the diagnostic report.
    /// </summary>
    public interface IGatewayRootService
    {
        Logger Logger { get; }
        HealthStatusBuilder HealthStatusBuilder { get; }
        GatewayConfiguration GatewayConfiguration { get; }
        AppConfiguration AppConfiguration { get; }
        IDeviceController DeviceController { get; }

        void Startup();
        void Shutdown();
        void SetRegisteredGateway(RegisteredGateway registeredGateway);

        /// <summary>
        /// Writes the report as a zip into the stream and returns the file name to offer it under.
        /// </summary>
        string CreateDiagnosticReport(Stream outputStream);
    }
}
