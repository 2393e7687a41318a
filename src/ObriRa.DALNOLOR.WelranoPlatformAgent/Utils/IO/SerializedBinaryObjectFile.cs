/*
 * Keeps a byte array in one file at a fixed path: Read gives null while the file is absent, and
 * Write replaces the whole file.
 */
using System.IO;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.IO
{
    public class SerializedBinaryObjectFile : ISerializedObjectFile<byte[]>
    {
        private readonly string path;

        public SerializedBinaryObjectFile(string path)
        {
            this.path = path;
        }

        public byte[] Read()
        {
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public void Write(byte[] content)
        {
            File.WriteAllBytes(path, content);
        }
    }
}
