/*
 * Gives JSON objects one shared converter, read from IotGatewayRoot.AzureJsonConverter when the
 * type is first used. ToJson, FromJson and ToString all go through that converter.
 */
using System;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Json;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.JsonObjects
{
	public abstract class AzureJsonObject
	{
		private static IJsonConverter jsonConverter = IotGatewayRoot.AzureJsonConverter;

		public virtual string ToJson()
		{
			return jsonConverter.Serialize(this);
		}

		public static object FromJson(string json, Type type)
		{
			return jsonConverter.Deserialize(json, type);
		}

		public override string ToString()
		{
			return ToJson();
		}
	}
}
