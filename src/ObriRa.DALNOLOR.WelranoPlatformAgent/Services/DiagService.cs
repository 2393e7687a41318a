/*
 * Runs diagnostic commands. The only option, savemock, snapshots the device controller's gateway,
 * its chamber list and each chamber's operating info into a SimpatiMock object, stores it, and
 * logs a command message. Arguments of any other type, or a null option, are ignored without
 * error, whereas ConfigService throws on a wrong argument type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices.SimpatiMock;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    internal class DiagService : Service
    {
        public enum DiagOptions
        {
            savemock,
        }

        public class DiagServiceExecutionArgs : ServiceExecutionArgs
        {
            /// <summary>
            /// The option is nullable, so a request may carry none. The setter is private, so the
            /// value is fixed once the object is constructed.
            /// </summary>
            internal DiagOptions? Options { get; private set; }

            public DiagServiceExecutionArgs(DiagOptions? options)
            {
                Options = options;
            }
        }

        public DiagService(ServiceContainer serviceContainer, Logger logger, ActiveIncidents activeIncidents, IDeviceController deviceController, IAgentToCloudConnector cloudConnector)
            : base(serviceContainer, logger, activeIncidents, deviceController, cloudConnector)
        { }
      
        protected override void OnExecute(ServiceExecutionArgs args)
        {            
            if (args is DiagServiceExecutionArgs executionArgs)
            {
                if (executionArgs.Options != null && executionArgs.Options == DiagOptions.savemock)
                {
                    SaveChambersToJson();
                }
            }
        }

        private void SaveChambersToJson()
        {
            SimpatiMock simpatiMock = new SimpatiMock();
            simpatiMock.Gateway = deviceController.GetGateway();
            simpatiMock.Chambers = deviceController.GetChambers();
            // Operating infos are keyed by chamber Index. If two chambers share an Index, the
            // later chamber's info replaces the earlier one. The controller is called once per
            // chamber, in list order.
            simpatiMock.OperatingInfos = new Dictionary<int, ChamberOperatingInfo>();
            foreach (Chamber c in simpatiMock.Chambers)
            {
                simpatiMock.OperatingInfos[c.Index] = deviceController.GetChamberOperatingInfo(c.Index);
            }
            simpatiMock.Store();
            LogCommand("Simpati Mock written to: simpatimock.json.");
        }
    }
}
