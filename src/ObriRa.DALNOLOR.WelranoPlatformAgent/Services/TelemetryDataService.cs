using System;
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Timers;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    /// <summary>
    /// Sends the current telemetry of each given connected chamber to the cloud, marked with the
    /// data type of the collection context (recording or monitoring).
    /// </summary>
    internal class TelemetryDataService : Service
    {
        internal class TelemetryDataServiceExecutionArgs : ServiceExecutionArgs
        {
            public TelemetryDataCollectionContext Context { get; }
            public IEnumerable<Chamber> Chambers { get; }

            public TelemetryDataServiceExecutionArgs(TelemetryDataCollectionContext context, Chamber chamber)
                : this(context, new[] { chamber })
            {
            }

            public TelemetryDataServiceExecutionArgs(TelemetryDataCollectionContext context, IEnumerable<Chamber> chambers)
            {
                Context = context;
                Chambers = chambers;
            }
        }

        public TelemetryDataService(ServiceContainer serviceContainer, Logger logger, ActiveIncidents activeIncidents, IDeviceController deviceController, IAgentToCloudConnector cloudConnector)
            : base(serviceContainer, logger, activeIncidents, deviceController, cloudConnector)
        {
        }

        protected override void OnExecute(ServiceExecutionArgs args)
        {
            if (!(args is TelemetryDataServiceExecutionArgs telemetryArgs))
            {
                throw new ArgumentException($"Parameter must be of type {typeof(TelemetryDataServiceExecutionArgs)}", nameof(args));
            }

            foreach (var chamber in telemetryArgs.Chambers)
            {
                SendTelemetry(chamber, telemetryArgs.Context.TelemetryDataType);
            }
        }

        /// <summary>
        /// A disconnected chamber, or one without data yet, is skipped. The data set is copied,
        /// because the device controller hands the same instance to every reader.
        /// </summary>
        private void SendTelemetry(Chamber chamber, TelemetryDataSetType type)
        {
            var telemetry = chamber.Connected ? deviceController.GetTelemetryDataSet(chamber) : null;
            if (telemetry == null)
            {
                return;
            }

            cloudConnector.SendTelemetryDataSet(chamber, new TelemetryDataSet { Measurements = telemetry.Measurements, Type = type });
            LastDataTransmittedAt = DateTime.UtcNow;
        }
    }
}
