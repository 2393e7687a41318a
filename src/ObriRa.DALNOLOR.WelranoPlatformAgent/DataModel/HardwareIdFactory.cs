using System;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.IO;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel
{
    /// <summary>
    /// Gives this machine's hardware id: created once as a new GUID and kept in
    /// gatewaysettings.json, shared by all deployment stages.
    /// </summary>
    public class HardwareIdFactory
    {
        private readonly GatewayConfiguration gatewayConfiguration;
        private readonly object createLock = new object();

        public HardwareIdFactory(GatewayConfiguration gatewayConfiguration)
        {
            this.gatewayConfiguration = gatewayConfiguration;
        }

        public string Get()
        {
            lock (createLock)
            {
                var settings = gatewayConfiguration.DeploymentStageSettings;
                if (string.IsNullOrWhiteSpace(settings.HardwareId))
                {
                    settings.HardwareId = Guid.NewGuid().ToString("N");
                    gatewayConfiguration.Save();
                }
                return settings.HardwareId;
            }
        }
    }
}
