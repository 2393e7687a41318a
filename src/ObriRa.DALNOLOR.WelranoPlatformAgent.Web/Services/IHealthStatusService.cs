/*
 * Contract for the three health queries the API serves: agent summary, per-agent status and
 * per-service status.
 */
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Health;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Services
{
	public interface IHealthStatusService
	{
		AgentHealthSummaryIndicator GetAgentHealthSummary();

		IEnumerable<HealthStatusIndicator> GetAllAgentHealthStatus();

		IEnumerable<ServiceHealthStatusIndicator> GetAllServiceHealthStatus();
	}
}
