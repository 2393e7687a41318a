/*
 * Reports the registration state of the gateway the device controller knows about. It asks the
 * gateway configuration for the current deployment stage whether that device id is registered.
 */
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Services
{
	public class ConfigurationService : IConfigurationService
	{
		private readonly IGatewayRootService gatewayRootService;

		public ConfigurationService(IGatewayRootService gatewayRootService)
		{
			this.gatewayRootService = gatewayRootService;
		}

		public Dictionary<string, bool> GetGatewayRegistrationStatus()
		{
			var result = new Dictionary<string, bool>();
			var gateway = gatewayRootService.DeviceController.GetGateway();
			if (gateway != null)
			{
				var deploymentStage = gatewayRootService.AppConfiguration.AppSettings.DeploymentStage;
				
				var registrySettings = gatewayRootService.GatewayConfiguration[deploymentStage];

				var isRegistered = registrySettings.IsRegistered(gateway.DeviceId);
				result.Add(gateway.DeviceId, isRegistered);
			}

			return result;
		}

		public bool IsGatewayRegistered(string gatewayDeviceId)
		{
			var status = GetGatewayRegistrationStatus();
			// An id missing from the dictionary, which includes every id when no gateway exists,
			// leaves registered at false.
			status.TryGetValue(gatewayDeviceId, out var registered);
			return registered;
		}
	}
}
