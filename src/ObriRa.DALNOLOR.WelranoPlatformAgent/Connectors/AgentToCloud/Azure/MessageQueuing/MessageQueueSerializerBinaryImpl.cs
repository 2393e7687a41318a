/*
 * BSON serializer for the message queue: it reads a SerializableMessageList and supplies an empty
 * list as its fallback. The new Deserialize hides the base one, so it applies only to callers that
 * hold this concrete type. It returns null when the result is another type.
 */
using Newtonsoft.Json.Bson;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.IO;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.MessageQueuing
{
	internal class MessageQueueSerializerBinaryImpl : SecureBinarySerializer
	{
		public MessageQueueSerializerBinaryImpl(ISerializedObjectFile<byte[]> file) : base(file)
		{
		}

		internal new SerializableMessageList Deserialize()
		{
			return base.Deserialize() as SerializableMessageList;
		}

		protected override ISignable CreateEmptyAsFallback()
		{
			return new SerializableMessageList();
		}

		protected override ISignable Deserialize(BsonDataReader reader, Newtonsoft.Json.JsonSerializer serializer)
		{
			return serializer.Deserialize<SerializableMessageList>(reader);
		}
	}
}
