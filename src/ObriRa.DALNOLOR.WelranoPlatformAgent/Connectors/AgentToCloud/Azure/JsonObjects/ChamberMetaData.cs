/*
 * Message of type "device-meta-data" whose body holds a chamber's name and device type under the
 * Chamber property. The gateway message uses the same type string and is told apart by its Gateway
 * property.
 */
using System;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.JsonObjects
{
	internal class ChamberMetaDataMessage : AzureJsonMessageBase
	{
		public ChamberMetaDataMessage(string tenantId, DateTime timestamp, ChamberMetaData metaData)
			: base("device-meta-data", tenantId, timestamp)
		{
			Chamber = metaData;
		}

		public ChamberMetaData Chamber { get; private set; }
	}

	internal class ChamberMetaData
	{
		public ChamberMetaData(string name, string deviceType)
		{
			Name = name;
			DeviceType = deviceType;
		}

		public string Name { get; private set; }
		public string DeviceType { get; private set; }
	}
}
