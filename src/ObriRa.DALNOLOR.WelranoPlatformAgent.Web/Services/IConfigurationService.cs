/*
 * Contract for reading gateway registration state, both as a map and per id.
 */
using System.Collections.Generic;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Services
{
	public interface IConfigurationService
	{
		Dictionary<string, bool> GetGatewayRegistrationStatus();

		bool IsGatewayRegistered(string key);
	}
}
