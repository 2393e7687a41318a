/*
 * Exception details inside a GraphQL error's extensions, holding only the stack trace lines.
 */
namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.GraphQL
{
	public class GraphQLErrorExtensionsException
	{
		public string[] StackTrace { get; set; }
	}
}
