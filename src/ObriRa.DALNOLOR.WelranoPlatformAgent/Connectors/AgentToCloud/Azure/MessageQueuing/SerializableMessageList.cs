/*
 * Serializable list of queued messages that carries a hash for signature checks. It is built from
 * live Message objects and can be read back from JSON.
 */
using Microsoft.Azure.Devices.Client;
using System.Collections.Generic;
using System.Text;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.IO;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.MessageQueuing
{
	internal class SerializableMessageList : JsonObject, ISignable
	{
		public int Hash { get; set; }

		public List<SerializableMessage> SerializableMessages { get; set; } = new List<SerializableMessage>();
		public SerializableMessageList()
			: this(new List<Message>())
		{
		}

		/// <summary>
		/// The list property is initialised before this body runs, so the conversion appends to an
		/// empty list. The parameterless constructor passes an empty list and so yields no
		/// messages.
		/// </summary>
		public SerializableMessageList(List<Message> messages)
		{
			messages.ForEach(msg => SerializableMessages.Add(new SerializableMessage(msg.Properties, MessageUtils.GetMessageBody(msg))));
		}

		public static SerializableMessageList FromJson(string json)
		{
			return IotGatewayRoot.DefaultJsonConverter.Deserialize<SerializableMessageList>(json);
		}

		/// <summary>
		/// Folds in each body character, then the encoded bytes of each property value, as
		/// hash*23+value starting from 17. Example: one message with body "A" and no properties
		/// gives 17*23+65 = 456. An empty list gives 17.
		/// </summary>
		public void SetHash()
		{
			int hash = 17;
			foreach (SerializableMessage message in SerializableMessages)
			{
				string body = message.Body;
				for (int i = 0; i < body.Length; i++)
				{
					char c = body[i];
					hash = hash * 23 + c;
				}
				var properties = message.Properties;
				foreach (var entry in properties)
				{
					byte[] strBytes = MessageUtils.MessageEncoding.GetBytes(entry.Value);
					foreach (var b in strBytes)
					{
						hash = hash * 23 + b;
					}
				}
			}
			Hash = hash;
		}
	}
}
