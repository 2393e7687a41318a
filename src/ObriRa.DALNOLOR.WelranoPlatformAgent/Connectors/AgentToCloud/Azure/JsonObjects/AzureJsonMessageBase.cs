/*
 * Base for messages sent through the Azure IoT device client. Each message serializes itself to
 * JSON and wraps the encoded bytes in a Message whose properties carry the message type and
 * protocol version.
 */
using Microsoft.Azure.Devices.Client;
using System;
using System.Text;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.JsonObjects
{
	internal abstract class AzureJsonMessageBase : AzureJsonObject
	{
		/// <summary>
		/// MessageType and ProtocolVersion stay out of the JSON body and travel only as the "type"
		/// and "version" message properties. TenantId and Timestamp are written in the body.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		protected const string ProtocolVersion = "0.2.0";
		[Newtonsoft.Json.JsonIgnore]
		public string MessageType { get; private set; }
		public string TenantId { get; private set; }
		public DateTime Timestamp { get; private set; }

		protected AzureJsonMessageBase(string messageType, string tenantId, DateTime timestamp)
		{
			ExceptionUtils.VerifyNotNullOrWhitespace(messageType, nameof(messageType));
			ExceptionUtils.VerifyNotNullOrWhitespace(tenantId, nameof(tenantId));

			MessageType = messageType;
			TenantId = tenantId;
			Timestamp = timestamp;
		}

		public Message ToMessage()
		{
			var serialized = ToJson();
			return new Message(MessageUtils.MessageEncoding.GetBytes(serialized))
			{
				Properties =
				{
					{ "type", MessageType},
					{ "version", ProtocolVersion }
				}
			};
		}
	}
}
