/*
 * Message of type "chamber-list" whose JSON body carries the given list of chamber strings.
 */
using System;
using System.Collections.Generic;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.JsonObjects
{
	internal class ChamberListSyncMessage : AzureJsonMessageBase
	{
		public ChamberListSyncMessage(string tenantId, DateTime timestamp, List<string> chambers)
			: base("chamber-list", tenantId, timestamp)
		{
			Chambers = chambers;
		}

		public List<string> Chambers { get; private set; }
	}
}
