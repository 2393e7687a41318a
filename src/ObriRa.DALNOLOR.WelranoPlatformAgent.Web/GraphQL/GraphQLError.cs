/*
 * Shape of one entry in a GraphQL reply's errors array, filled when the registration reply is
 * deserialized.
 */
namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.GraphQL
{
	public class GraphQLError
	{
		public string Message { get; set; }
		public GraphQLErrorLocation[] Locations { get; set; }
		public string[] Path { get; set; }
		public GraphQLErrorExtensions Extensions { get; set; }
	}
}
