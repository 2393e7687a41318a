/*
 * Base for agent services. It holds the shared dependencies, records when a service last ran and
 * last sent data, and reports those two times as its health status. Execute stamps LastInvokedAt,
 * delegates to the subclass's OnExecute, and turns any AgentException into an active incident
 * instead of letting it propagate. Other exception types still reach the caller.
 */
using System;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Health;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents.Exceptions;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    internal abstract class Service : IHealthStatusProvider
    {
        protected readonly ServiceContainer serviceContainer;
        protected readonly Logger logger;
        protected readonly ActiveIncidents activeIncidents;
        protected readonly IDeviceController deviceController;
        protected readonly IAgentToCloudConnector cloudConnector;

        /// <summary>
        /// Time when the service had been invoked last.
        /// </summary>
        public DateTime? LastInvokedAt { get; set; }

        /// <summary>
        /// Time when the service had transmitted data to the IoT-Hub last.
        /// </summary>
        public DateTime? LastDataTransmittedAt { get; set; }

        protected Service(ServiceContainer serviceContainer,
            Logger logger,
            ActiveIncidents activeIncidents,
            IDeviceController deviceController,
            IAgentToCloudConnector cloudConnector)
        {
            this.serviceContainer = serviceContainer;
            this.logger = logger;
            this.activeIncidents = activeIncidents;
            this.deviceController = deviceController;
            this.cloudConnector = cloudConnector;
        }

        protected abstract void OnExecute(ServiceExecutionArgs args);

        internal void Execute(ServiceExecutionArgs args)
        {
            try
            {
                // Stamped before OnExecute, so subclasses can use it as the run time, and it is
                // stamped even when the run then fails.
                LastInvokedAt = DateTime.UtcNow;
                OnExecute(args);
            }
            catch (AgentException e)
            {
                activeIncidents.AddIncidentAndLog(e);
            }
        }

        protected void LogCommand(string message)
        {
            logger.Log("Main", LogLevel.Info, message);
        }

        #region IHealthStatusProvider

        /// <summary>
        /// Built fresh on each read, so it always reflects the current timestamps.
        /// </summary>
        HealthStatusIndicator IHealthStatusProvider.StatusIndicator => GetStatusIndicator();

        protected virtual HealthStatusIndicator GetStatusIndicator()
        {
            return new ServiceHealthStatusIndicator(GetType(), LastInvokedAt, LastDataTransmittedAt);
        }

        #endregion

        /// <summary>
        /// Empty base type. Each service casts it to its own derived args type and rejects any
        /// other type.
        /// </summary>
        internal class ServiceExecutionArgs
        {
        }
    }
}
