/*
 * Web API endpoint that returns the health status of each service, read through the injected
 * health status service.
 */
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Health;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Services;
using Microsoft.AspNetCore.Mvc;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Controllers
{
	[Route("api/[controller]")]
	public class ServiceHealthStatusController : ControllerBase
	{
		// GET api/servicehealthstatus
		[HttpGet]
		public IEnumerable<ServiceHealthStatusIndicator> Get()
		{
			// The service's sequence is serialized unchanged as the response body.
			return healthStatusService.GetAllServiceHealthStatus();
		}

		private readonly IHealthStatusService healthStatusService;

		public ServiceHealthStatusController(IHealthStatusService healthStatusService)
		{
			this.healthStatusService = healthStatusService;
		}
	}
}
