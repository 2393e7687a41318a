/*
 * Position in the query text that a GraphQL error points to.
 */
namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.GraphQL
{
	public class GraphQLErrorLocation
	{
		public int Line { get; set; }
		public int Column { get; set; }
	}
}
