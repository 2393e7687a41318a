/*
 * JSON counterpart of the binary queue serializer. It parses text through
 * SerializableMessageList.FromJson, writes with the list's own ToJson, and supplies an empty list
 * as its fallback.
 */
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.IO;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.MessageQueuing
{
	internal class MessageQueueSerializerJsonImpl : SecureJsonSerializer
	{
		public MessageQueueSerializerJsonImpl(ISerializedObjectFile<string> messageQueueFile) : base(messageQueueFile)
		{
		}

		protected override ISignable Deserialize(string serialized)
		{
			return SerializableMessageList.FromJson(serialized);
		}

		protected override ISignable CreateEmptyAsFallback()
		{
			return new SerializableMessageList();
		}

		protected override string ToJson(ISignable messageList)
		{
			return (messageList as SerializableMessageList).ToJson();
		}
	}
}
