/*
 * Connection details returned for a registered gateway, later copied into a RegisteredGateway.
 */
namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.GraphQL
{
	public class IotHubConnectionInfo
	{
		public string ID { get; set; }
		public string HostName { get; set; }
		public string Token { get; set; }
	}
}
