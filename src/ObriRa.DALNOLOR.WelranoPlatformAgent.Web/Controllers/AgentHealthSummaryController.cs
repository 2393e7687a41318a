/*
 * Web API endpoint that gets the agent health summary from the health status service and, before
 * returning it, adds a configuration-page link to a gateway-not-registered incident if one is
 * present.
 */
using System.Linq;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Health;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents.Exceptions;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Services;
using Microsoft.AspNetCore.Mvc;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Controllers
{
	[Route("api/[controller]")]
	public class AgentHealthSummaryController : ControllerBase
	{
		// GET api/agenthealthsummary
		[HttpGet]
		public AgentHealthSummaryIndicator Get()
		{
			var healthSummary = healthStatusService.GetAgentHealthSummary();
			// Decorate returns nothing and works on this same summary object, so it has to run
			// before the return.
			Decorate(healthSummary);
			return healthSummary;
		}

		private readonly IHealthStatusService healthStatusService;

		public AgentHealthSummaryController(IHealthStatusService healthStatusService)
		{
			this.healthStatusService = healthStatusService;
		}

		private void Decorate(AgentHealthSummaryIndicator healthSummary)
		{
			var gatewayNotRegisteredException =
				healthSummary.HealthSummary.ErrorIncidentsByLatest.OfType<GatewayNotRegisteredException>().FirstOrDefault();
			// Only the first matching incident gets the link; when there is none, the
			// null-conditional call is skipped.
			gatewayNotRegisteredException?.SetLinkToConfigurationMenu($"<a href=\"Configuration\">Configuration</a>");
		}
	}
}
