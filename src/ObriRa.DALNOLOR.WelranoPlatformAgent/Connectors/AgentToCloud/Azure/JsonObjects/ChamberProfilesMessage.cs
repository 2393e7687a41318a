/*
 * Message of type "chamber-profiles" that maps profile keys to their descriptions.
 * ProfileDescription holds a type, a name and a unit, plus optional Scale, Default, InputMin,
 * InputMax, Incr and Decr values that stay null when not set.
 */
using System;
using System.Collections.Generic;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.JsonObjects
{
	internal class ChamberProfilesMessage : AzureJsonMessageBase
	{
		public ChamberProfilesMessage(string tenantId, DateTime timestamp, Dictionary<string,ProfileDescription> profiles)
			: base("chamber-profiles", tenantId, timestamp)
		{
			Profiles = profiles;
		}

		public Dictionary<string, ProfileDescription> Profiles { get; private set; }
	}

	internal class ProfileDescription
	{
		public string Type { get; set; }
		public string Name { get; set; }
		public string Unit { get; set; }
		public int? Scale { get; set; }
		public double? Default { get; set; }
		public double? InputMin { get; set; }
		public double? InputMax { get; set; }
		public double? Incr { get; set; }
		public double? Decr { get; set; }
	}
}
