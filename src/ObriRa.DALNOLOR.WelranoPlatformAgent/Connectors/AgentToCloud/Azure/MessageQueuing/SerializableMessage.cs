/*
 * Stored form of one queued message: its properties, and its body decoded to a string with
 * MessageUtils.MessageEncoding. MessageQueue.Restore re-encodes the body with the same encoding.
 */
using Microsoft.Azure.Devices.Client;
using System.Collections.Generic;
using System.Text;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.MessageQueuing
{
	internal class SerializableMessage
	{
		public IDictionary<string, string> Properties { get; set; }
		public string Body { get; set; }

		public SerializableMessage()
		{

		}

		public SerializableMessage(IDictionary<string, string> properties, byte[] body)
		{
			Properties = properties;
			Body = MessageUtils.MessageEncoding.GetString(body);
		}
	}
}
