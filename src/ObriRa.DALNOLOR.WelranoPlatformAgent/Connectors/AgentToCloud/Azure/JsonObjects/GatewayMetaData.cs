/*
 * Message of type "device-meta-data" that describes the gateway by its serial and software
 * versions under the Gateway property.
 */
using System;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.JsonObjects
{
	internal class GatewayMetaDataMessage : AzureJsonMessageBase
	{
		public GatewayMetaDataMessage(string tenantId, DateTime timestamp, GatewayMetaData metaData)
			: base("device-meta-data", tenantId, timestamp)
		{
			Gateway = metaData;
		}

		public GatewayMetaData Gateway { get; set; }
	}

	internal class GatewayMetaData
	{
		public GatewayMetaData(string serial, VersionDescriptions versions)
		{
			Serial = serial;
			Versions = versions;
		}

		public string Serial { get; private set; }
		public VersionDescriptions Versions { get; private set; }
	}

	/// <summary>
	/// Copies the version strings from DataModel.Versions and renames them: AgentVersion becomes
	/// Gateway, OsVersion becomes Os, DotnetVersion becomes Dotnet and SimpatiVersion becomes
	/// Simpati. These new names are the ones that appear in the JSON.
	/// </summary>
	public class VersionDescriptions
	{
		public VersionDescriptions(DataModel.Versions versions)
		{
			Gateway = versions.AgentVersion;
			Os = versions.OsVersion;
			Dotnet = versions.DotnetVersion;
			Simpati = versions.SimpatiVersion;
		}

		public string Gateway { get; private set; }
		public string Os { get; private set; }
		public string Dotnet { get; private set; }
		public string Simpati { get; private set; }
	}
}
