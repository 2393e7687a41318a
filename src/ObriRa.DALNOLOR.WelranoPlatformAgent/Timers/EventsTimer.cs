using System;
using System.Collections.Generic;
using System.Linq;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Services;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Timers
{
    /// <summary>
    /// Every few seconds sends the connected chambers' changes of mode and state, their new and
    /// resolved errors and their info events.
    /// </summary>
    internal class EventsTimer : PlatformAgentTimerBase
    {
        public EventsTimer(ServiceContainer serviceContainer, Logger logger, IDeviceController deviceController)
            : base(serviceContainer, logger, deviceController)
        {
        }

        protected override TimeSpan GetInterval() => TimeSpan.FromSeconds(5);

        protected override List<Service> GetServices()
        {
            return new List<Service> { serviceContainer.StateService, serviceContainer.ErrorService, serviceContainer.InfoEventService };
        }

        /// <summary>
        /// The info event service takes only its own args type; the other two accept it as device
        /// args.
        /// </summary>
        protected override Service.ServiceExecutionArgs GetServiceExecutionArgs()
        {
            return new InfoEventService.InfoEventServiceExecutionArgs(deviceController.GetChambers().Where(chamber => chamber.Connected).ToList());
        }
    }
}
