/*
 * Runs a chamber operation and then blocks until the chamber reports it done or a timeout passes,
 * leaving the operation itself and its completion check to derived classes. Execute takes the
 * chamber index, hands it to ExecuteDeviceOperation, then polls IsDeviceOperationExecuted with
 * that same index.
 */
using System;
using System.Diagnostics;
using System.Threading;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    internal abstract class OperateChamberService : DeviceService
    {
        #region Constructor

        protected OperateChamberService(ServiceContainer serviceContainer, Logger logger, ActiveIncidents activeIncidents, IDeviceController deviceController, IAgentToCloudConnector cloudConnector)
         : base(serviceContainer, logger, activeIncidents, deviceController, cloudConnector)
        {
        }

        #endregion
        #region Methods

        protected override void Execute(Device device)
        {
            var chamber = ExpectDeviceToBeChamber(device);

            ExecuteDeviceOperation(chamber.Index);

            // The calling thread stays blocked here for up to the 15 s timeout.
            WaitForOperationCompleted(chamber);
        }



        protected abstract void ExecuteDeviceOperation(int chamberIndex);

        protected abstract string GetTranslatedName();
        

        bool WaitForOperationCompleted(Chamber chamber)
        {

            const int WaitTimeInMs = 200;
            const int TimeoutInMs = 15000; // max wait time of 15 seconds.

            var sw = Stopwatch.StartNew();
            // Checks every 200 ms until 15000 ms have elapsed, about 75 checks, and an operation
            // already done on entry returns at once without sleeping.
            while (sw.ElapsedMilliseconds < TimeoutInMs)
            {
                if (IsOperationExecuted(chamber))
                    return true;

                Thread.Sleep(WaitTimeInMs);
            }
            // False means the timeout passed before the derived class reported completion.
            return false;
        }

        bool IsOperationExecuted(Chamber chamber)
        {
            return IsDeviceOperationExecuted(chamber.Index);
        }

        protected abstract bool IsDeviceOperationExecuted(int chamberIndex);


        #endregion
    }
}
