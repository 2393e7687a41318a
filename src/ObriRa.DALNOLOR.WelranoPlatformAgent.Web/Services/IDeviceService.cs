/*
 * Contract the web layer uses to read chambers and the gateway device.
 */
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Services
{
	public interface IDeviceService
	{
		IEnumerable<Chamber> GetAllChambers();

		Gateway GetGateway();
	}
}
