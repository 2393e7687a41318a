/*
 * Adapter that forwards each health query from the web layer to the gateway root's health status
 * builder and returns its result unchanged; the summary, agent status and service status endpoints
 * read through it.
 */
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Health;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Services
{
	public class HealthStatusService : IHealthStatusService
	{
		private readonly IGatewayRootService gatewayRootService;

		public HealthStatusService(IGatewayRootService gatewayRootService)
		{
			this.gatewayRootService = gatewayRootService;
		}

		public AgentHealthSummaryIndicator GetAgentHealthSummary()
		{
			return gatewayRootService.HealthStatusBuilder.GetAgentHealthSummary();
		}

		public IEnumerable<HealthStatusIndicator> GetAllAgentHealthStatus()
		{
			return gatewayRootService.HealthStatusBuilder.GetAgentStatus();
		}

		public IEnumerable<ServiceHealthStatusIndicator> GetAllServiceHealthStatus()
		{
			return gatewayRootService.HealthStatusBuilder.GetServiceStatus();
		}
	}
}
