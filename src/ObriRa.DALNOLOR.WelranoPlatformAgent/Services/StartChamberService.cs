/*
 * Supplies the start-specific steps for the chamber operation flow inherited from
 * OperateChamberService. One step sends the start command, one asks whether the chamber reports
 * itself started, and one gives the command's translated name.
 */
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    internal class StartChamberService : OperateChamberService
    {
        public StartChamberService(ServiceContainer serviceContainer, Logger logger, ActiveIncidents activeIncidents, IDeviceController deviceController, IAgentToCloudConnector cloudConnector)
            : base(serviceContainer, logger, activeIncidents, deviceController, cloudConnector)
        {
        }

        /// <summary>
        /// Sends the start command for the chamber at the given controller index.
        /// </summary>
        protected override void ExecuteDeviceOperation(int chamberIndex)
        {
            deviceController.StartChamber(chamberIndex);
        }

        /// <summary>
        /// Reports success only when the device controller says this chamber is started.
        /// </summary>
        protected override bool IsDeviceOperationExecuted(int chamberIndex)
        {
            return deviceController.IsChamberStarted(chamberIndex);
        }

        /// <summary>
        /// Returns the localized start-command name from the translation resources.
        /// </summary>
        protected override string GetTranslatedName()
        {
            return Resources.Translations.CommandType_StartDevice;
        }
    }
}
