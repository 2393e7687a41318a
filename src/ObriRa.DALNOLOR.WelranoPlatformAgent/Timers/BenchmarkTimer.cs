using System;
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Services;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;
using static ObriRa.DALNOLOR.WelranoPlatformAgent.Services.TelemetryDataService;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Timers
{
    /// <summary>
    /// Load test: sends the monitoring data of all chambers every second, so the send statistics
    /// show how the cloud link copes. Started only on its own, never with all.
    /// </summary>
    internal class BenchmarkTimer : PlatformAgentTimerBase
    {
        public BenchmarkTimer(ServiceContainer serviceContainer, Logger logger, IDeviceController deviceController)
            : base(serviceContainer, logger, deviceController)
        {
        }

        protected override TimeSpan GetInterval() => TimeSpan.FromSeconds(1);

        protected override List<Service> GetServices() => new List<Service> { serviceContainer.TelemetryDataService };

        protected override Service.ServiceExecutionArgs GetServiceExecutionArgs()
        {
            var context = new TelemetryDataCollectionContext
            {
                InvokedAt = DateTime.UtcNow,
                IntervalSeconds = 1,
                TelemetryDataType = TelemetryDataSetType.Monitoring
            };
            return new TelemetryDataServiceExecutionArgs(context, deviceController.GetChambers());
        }
    }
}
