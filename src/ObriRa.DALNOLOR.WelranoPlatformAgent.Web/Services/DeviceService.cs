/*
 * Adapter that gives the web layer the chambers and the gateway exactly as the gateway root's
 * device controller returns them.
 */
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Services
{
	public class DeviceService : IDeviceService
	{
		private readonly IGatewayRootService gatewayRootService;

		public DeviceService(IGatewayRootService gatewayRootService)
		{
			this.gatewayRootService = gatewayRootService;
		}

		public IEnumerable<Chamber> GetAllChambers()
		{
			return gatewayRootService.DeviceController.GetChambers();
		}

		public Gateway GetGateway()
		{
			return gatewayRootService.DeviceController.GetGateway();
		}
	}
}
