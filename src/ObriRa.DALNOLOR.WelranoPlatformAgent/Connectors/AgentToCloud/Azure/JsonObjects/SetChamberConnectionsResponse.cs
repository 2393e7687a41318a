/*
 * Parses a response that carries a correlation id and, for each chamber key, the device id and
 * token to connect with. FromJson returns null when the converter yields another type.
 */
using System.Collections.Generic;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.JsonObjects
{
	internal class SetChamberConnectionsResponse : AzureJsonObject
	{
		public string CorrelationId { get; set; }
		public Dictionary<string, ChamberConnection> Chambers { get; set; }

		internal static SetChamberConnectionsResponse FromJson(string json)
		{
			return FromJson(json, typeof(SetChamberConnectionsResponse)) as SetChamberConnectionsResponse;
		}
	}

	public class ChamberConnection
	{
		public string DeviceId { get; set; }
		public string Token { get; set; }
	}
}
