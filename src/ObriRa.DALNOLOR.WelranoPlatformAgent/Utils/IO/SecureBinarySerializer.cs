using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.IO
{
    /// <summary>
    /// Keeps a signable object as BSON in a file. Serialize signs the object before writing, so
    /// the reader can compare the stored hash with one computed from the content it read.
    /// </summary>
    internal abstract class SecureBinarySerializer : ISerializer<ISignable>
    {
        private readonly ISerializedObjectFile<byte[]> file;

        protected SecureBinarySerializer(ISerializedObjectFile<byte[]> file)
        {
            this.file = file;
        }

        /// <summary>
        /// Creates the object returned when nothing is stored.
        /// </summary>
        protected abstract ISignable CreateEmptyAsFallback();

        protected abstract ISignable Deserialize(BsonDataReader reader, JsonSerializer serializer);

        public void Clear()
        {
            file.Write(Array.Empty<byte>());
        }

        /// <summary>
        /// An empty or missing file gives the fallback, signed, so it passes the callers' check.
        /// </summary>
        public ISignable Deserialize()
        {
            var bytes = file.Read();
            if (bytes == null || bytes.Length == 0)
            {
                var empty = CreateEmptyAsFallback();
                empty.SetHash();
                return empty;
            }

            using (var reader = new BsonDataReader(new MemoryStream(bytes)) { DateTimeKindHandling = DateTimeKind.Utc })
            {
                return Deserialize(reader, JsonSerializer.CreateDefault());
            }
        }

        public void Serialize(ISignable value)
        {
            value.SetHash();
            using (var stream = new MemoryStream())
            {
                using (var writer = new BsonDataWriter(stream))
                {
                    JsonSerializer.CreateDefault().Serialize(writer, value);
                }
                file.Write(stream.ToArray());
            }
        }
    }
}
