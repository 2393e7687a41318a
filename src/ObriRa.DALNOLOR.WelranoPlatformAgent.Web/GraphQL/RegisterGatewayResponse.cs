/*
 * Result of the registerGateway mutation: connection details plus the tenant id.
 */
namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.GraphQL
{
	public class RegisterGatewayResponse
	{
		public IotHubConnectionInfo Connection { get; set; }
		public string TenantId { get; set; }
	}
}
