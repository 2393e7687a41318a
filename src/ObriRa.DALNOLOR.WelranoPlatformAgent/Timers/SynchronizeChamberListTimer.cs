/*
 * An hourly timer that runs only the RegisterService. On each run it passes the full current
 * chamber list and the gateway's device id in UpdateCloud mode.
 */
using System;
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Services;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;
using static ObriRa.DALNOLOR.WelranoPlatformAgent.Services.RegisterService;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Timers
{
    /// <summary>
    /// Reports the current chamber list to the cloud every hour, so the cloud's list heals from
    /// a missed change.
    /// </summary>
    internal class SynchronizeChamberListTimer : PlatformAgentTimerBase
    {
        public SynchronizeChamberListTimer(ServiceContainer serviceContainer, Logger logger, IDeviceController deviceController)
            : base(serviceContainer, logger, deviceController)
        {
        }

        protected override TimeSpan GetInterval() => TimeSpan.FromHours(1);

        protected override List<Service> GetServices() => new List<Service> { serviceContainer.RegisterService };

        protected override Service.ServiceExecutionArgs GetServiceExecutionArgs()
        {
            // The chambers and the gateway are read fresh on every run, so chambers added or
            // removed during the last hour are included. A null gateway would throw here when
            // DeviceId is read.
            return new RegisterServiceExecutionArgs(deviceController.GetChambers(), deviceController.GetGateway().DeviceId, RegisterServiceExecutionArgs.RegistrationMode.UpdateCloud);
        }
    }
}
