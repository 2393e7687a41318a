/*
 * Web API endpoint that returns the gateway device, taken unchanged from the injected device
 * service.
 */
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Services;
using Microsoft.AspNetCore.Mvc;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Controllers
{
	[Route("api/[controller]")]
	public class GatewayController : ControllerBase
	{
		private readonly IDeviceService deviceService;

		public GatewayController(IDeviceService deviceService)
		{
			this.deviceService = deviceService;
		}

		// GET api/gateway
		[HttpGet]
		public Gateway Get()
		{
			// ASP.NET Core's default formatters send a null gateway as 204 No Content.
			return deviceService.GetGateway();
		}
	}
}
