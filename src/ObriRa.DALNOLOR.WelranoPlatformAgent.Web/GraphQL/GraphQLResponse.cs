/*
 * Generic GraphQL reply: Data holds the typed result and Errors holds any reported errors.
 */
namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Web.GraphQL
{
	public class GraphQLResponse<T>
	{
		public T Data { get; set; }
		public GraphQLError[] Errors { get; set; }
	}
}
