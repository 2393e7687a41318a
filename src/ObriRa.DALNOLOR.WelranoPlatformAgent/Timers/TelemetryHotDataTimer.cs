/*
 * Periodically collects monitoring telemetry for all chambers through the telemetry data service,
 * at the interval given in the application settings.
 */
using System;
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Services;
using static ObriRa.DALNOLOR.WelranoPlatformAgent.Services.TelemetryDataService;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.IO;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Timers
{
    internal class TelemetryHotDataTimer: PlatformAgentTimerBase
    {
        private readonly AppConfiguration appConfiguration;

        public TelemetryHotDataTimer(AppConfiguration appConfiguration, ServiceContainer serviceContainer, Logger logger, IDeviceController deviceController)
            :base(serviceContainer, logger, deviceController)
        {
            this.appConfiguration = appConfiguration;
        }
        
        protected override TimeSpan GetInterval()
        {
            // The setting is read again on every call. The base uses it once, at Start, while each
            // elapse reads it again for the context. A changed setting therefore shows in
            // IntervalSeconds but not in the timer period.
            return TimeSpan.FromSeconds(this.appConfiguration.AppSettings
                .TelemetryHotDataIntervalSeconds);
        }

        protected override List<Service> GetServices()
        {
            return new List<Service> { serviceContainer.TelemetryDataService };
        }

        protected override Service.ServiceExecutionArgs GetServiceExecutionArgs()
        {
            var context = new TelemetryDataCollectionContext()
            {
                InvokedAt = DateTime.UtcNow,
                IntervalSeconds = Convert.ToInt32(this.GetInterval().TotalSeconds),
                TelemetryDataType = TelemetryDataSetType.Monitoring
            };

            var chambers = deviceController.GetChambers();

            return new TelemetryDataServiceExecutionArgs(context, chambers);
        }
    }
}
