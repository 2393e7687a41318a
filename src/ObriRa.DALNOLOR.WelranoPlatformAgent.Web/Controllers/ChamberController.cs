/*
 * Web API endpoint that lists the chambers by passing the request straight to the injected device
 * service.
 */
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Services;
using Microsoft.AspNetCore.Mvc;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Controllers
{
	[Route("api/[controller]")]
	public class ChamberController : ControllerBase
	{
		private readonly IDeviceService deviceService;

		public ChamberController(IDeviceService deviceService)
		{
			this.deviceService = deviceService;
		}

		// GET api/Chamber
		[HttpGet]
		public IEnumerable<Chamber> Get()
		{
			// The device service's sequence is returned unchanged as the response body.
			return deviceService.GetAllChambers();
		}
	}
}
