/*
 * Supplies the stop-specific steps for the chamber operation flow inherited from
 * OperateChamberService. One step sends the stop command, one asks whether the chamber reports
 * itself stopped, and one gives the command's translated name.
 */
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    internal class StopChamberService : OperateChamberService
    {
        public StopChamberService(ServiceContainer serviceContainer, Logger logger, ActiveIncidents activeIncidents, IDeviceController deviceController, IAgentToCloudConnector cloudConnector)
            : base(serviceContainer, logger, activeIncidents, deviceController, cloudConnector)
        {
        }

        /// <summary>
        /// Sends the stop command for the chamber at the given controller index.
        /// </summary>
        protected override void ExecuteDeviceOperation(int chamberIndex)
        {
            deviceController.StopChamber(chamberIndex);
        }

        /// <summary>
        /// Reports success only when the device controller says this chamber is stopped.
        /// </summary>
        protected override bool IsDeviceOperationExecuted(int chamberIndex)
        {
            return deviceController.IsChamberStopped(chamberIndex);
        }

        /// <summary>
        /// Returns the localized stop-command name from the translation resources.
        /// </summary>
        protected override string GetTranslatedName()
        {
            return Resources.Translations.CommandType_StopDevice;
        }
    }
}
