/*
 * Web API endpoint that returns the health status of every agent, taken from the health status
 * service that the container passes to the constructor.
 */
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Health;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Services;
using Microsoft.AspNetCore.Mvc;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents.Exceptions;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Controllers
{
	[Route("api/[controller]")]
	public class AgentHealthStatusController : ControllerBase
	{
		// GET api/agenthealthstatus
		[HttpGet]
		public IEnumerable<HealthStatusIndicator> Get()
		{
			// Whatever sequence the service returns is serialized unchanged as the response body.
			return healthStatusService.GetAllAgentHealthStatus();
		}

		private readonly IHealthStatusService healthStatusService;

		public AgentHealthStatusController(IHealthStatusService healthStatusService)
		{
			this.healthStatusService = healthStatusService;
		}
	}
}
