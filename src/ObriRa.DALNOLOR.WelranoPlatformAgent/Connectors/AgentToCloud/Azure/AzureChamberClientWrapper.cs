/*
 * Chamber device client wrapper that adds no behaviour: both constructors pass straight to
 * AzureDeviceClientWrapper, one with no arguments and one with a registered chamber, host name and
 * logger.
 */
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.RegisteredDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure
{
    internal class AzureChamberClientWrapper : AzureDeviceClientWrapper
    {
        internal AzureChamberClientWrapper() : base()
        {
            
        }
        public AzureChamberClientWrapper(RegisteredChamber registeredChamber, string hostName, Logger logger)
            : base(registeredChamber, hostName, logger)
        {
        }
    }
}
