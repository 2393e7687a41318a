/*
 * Overrides the default JSON settings so that names are written in camel case and null values are
 * left out.
 */
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Json;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.JsonObjects
{
	internal class AzureJsonSettings : DefaultJsonSettings
	{
		public override bool NamesAreCamelCase => true;
		public override bool IgnoreNullValues => true;
	}
}
