/*
 * Extensions object of a GraphQL error; the error translator checks Code for FORBIDDEN.
 */
namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.GraphQL
{
	public class GraphQLErrorExtensions
	{
		public string Code { get; set; }
		public GraphQLErrorExtensionsException Exception { get; set; }
	}
}
