/*
 * Data wrapper whose property name matches the registerGateway field in the reply.
 */
namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.GraphQL
{
	public class RegisterGatewayResponseContent
	{
		public RegisterGatewayResponse RegisterGateway { get; set; }
	}
}
