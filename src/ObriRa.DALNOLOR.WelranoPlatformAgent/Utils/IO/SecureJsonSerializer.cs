using System;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.IO
{
    /// <summary>
    /// Base for serializers that keep a message queue as one JSON string in a file; subclasses
    /// supply parsing, JSON output and the empty fallback.
    /// </summary>
    internal abstract class SecureJsonSerializer : ISerializer<ISignable>
    {
        /// <summary>
        /// Store / load serialized data to/from file.
        /// </summary>
        private readonly ISerializedObjectFile<string> messageQueueFile;

        protected SecureJsonSerializer(ISerializedObjectFile<string> messageQueueFile)
        {
            this.messageQueueFile = messageQueueFile;
        }

        /// <summary>
        /// Deserialize Json string to c# object.
        /// </summary>
        protected abstract ISignable Deserialize(string serialized);

        /// <summary>
        /// Creates the signable object that is returned when the stored data is empty.
        /// </summary>
        protected abstract ISignable CreateEmptyAsFallback();
        protected abstract string ToJson(ISignable messageList);

        public void Clear()
        {
            // Clearing writes an empty string, so the next Deserialize returns the fallback
            // instead of parsing.
            messageQueueFile.Write(String.Empty);
        }

        public virtual ISignable Deserialize()
        {
            var serialized = this.messageQueueFile.Read();

            // Null and empty content both mean no stored queue and never reach the subclass
            // parser.
            if (serialized == null || serialized.Length == 0)
                return CreateEmptyAsFallback();

            return Deserialize(serialized);
        }

        public void Serialize(ISignable messageList)
        {
            // The JSON text replaces the whole stored content.
            var serialized = ToJson(messageList);
            this.messageQueueFile.Write(serialized);
        }
    }
}
