/*
 * Assembles the health view from three sources. The first is the active incidents, sorted newest
 * first and split by level. The second is the agent's own indicators: its start time, the timers
 * flag and two providers from the cloud connector. The third is the status indicator of each
 * service. Setup must run before the status methods; until then both provider lists are empty, so
 * the methods return only the fixed agent indicators and no services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Services;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Health
{
    /// <summary>
    /// Collects the health of the agent for the web console: a summary of the active incidents,
    /// the agent's own indicators and one indicator per service.
    /// </summary>
    public class HealthStatusBuilder
    {
        private readonly ServiceContainer serviceContainer;
        private readonly AgentToCloudConnectorAzureImpl cloudConnector;
        private readonly ActiveIncidents activeIncidents;
        /// <summary>
        /// Taken when the builder is constructed, so "Running Since" reports the builder's creation
        /// time.
        /// </summary>
        private readonly DateTime startedAtUtc = DateTime.UtcNow;
        /// <summary>
        /// Both lists start empty, so calling the status methods before Setup yields no provider
        /// entries instead of a null reference.
        /// </summary>
        private List<IHealthStatusProvider> agentStatusProviders = new List<IHealthStatusProvider>();
        private List<IHealthStatusProvider> serviceStatusProviders = new List<IHealthStatusProvider>();

        internal HealthStatusBuilder(ServiceContainer serviceContainer, AgentToCloudConnectorAzureImpl cloudConnector, ActiveIncidents activeIncidents)
        {
            this.serviceContainer = serviceContainer;
            this.cloudConnector = cloudConnector;
            this.activeIncidents = activeIncidents;
        }

        /// <summary>
        /// Gathers the providers once; the services are created here if they were not yet.
        /// </summary>
        public void Setup()
        {
            // Setup replaces both lists outright, so calling it again re-reads the providers from
            // the container and the connector.
            agentStatusProviders = new List<IHealthStatusProvider> { cloudConnector.MessageQueueStatusProvider, cloudConnector.SendEventStatisticsProvider };
            serviceStatusProviders = new List<IHealthStatusProvider>
            {
                serviceContainer.StartupService, serviceContainer.RegisterService, serviceContainer.UnregisterService,
                serviceContainer.ConnectService, serviceContainer.DisconnectService, serviceContainer.MetaDataService,
                serviceContainer.TelemetryDataService, serviceContainer.StateService, serviceContainer.ErrorService,
                serviceContainer.InfoEventService, serviceContainer.TimersService, serviceContainer.ShutdownService
            };
        }

        public AgentHealthSummaryIndicator GetAgentHealthSummary()
        {
            // ToArray copies the values in one step (ICollection.CopyTo), so incidents added or
            // removed by other threads meanwhile do not break the enumeration.
            var incidents = activeIncidents.Incidents.Values.ToArray().OrderByDescending(incident => incident.OccurrenceTimeUtc).ToList();

            // Sorting happens before the split, so each level list keeps the newest-first order.
            // Every incident lands in exactly one list, since the three levels cover all
            // AgentIncidentLevel values.
            var summary = new AgentHealthSummary
            {
                ErrorIncidentsByLatest = incidents.Where(incident => incident.Level == AgentIncidentLevel.Error).ToList(),
                WarningIncidentsByLatest = incidents.Where(incident => incident.Level == AgentIncidentLevel.Warning).ToList(),
                InfoIncidentsByLatest = incidents.Where(incident => incident.Level == AgentIncidentLevel.Info).ToList()
            };
            return new AgentHealthSummaryIndicator(summary);
        }

        public IEnumerable<HealthStatusIndicator> GetAgentStatus()
        {
            var status = new List<HealthStatusIndicator>
            {
                new HealthStatusIndicator("Running Since (UTC)", startedAtUtc),
                new HealthStatusIndicator("Timers Enabled", TimersService.TimersEnabled)
            };
            // Each call reads StatusIndicator afresh from every provider, so the result reflects
            // the moment of the call.
            status.AddRange(agentStatusProviders.Select(provider => provider.StatusIndicator));
            return status;
        }

        public IEnumerable<ServiceHealthStatusIndicator> GetServiceStatus()
        {
            // OfType drops any indicator that is not a ServiceHealthStatusIndicator, null ones
            // included. ToList fixes the result at call time rather than leaving a lazy query.
            return serviceStatusProviders.Select(provider => provider.StatusIndicator).OfType<ServiceHealthStatusIndicator>().ToList();
        }
    }
}
