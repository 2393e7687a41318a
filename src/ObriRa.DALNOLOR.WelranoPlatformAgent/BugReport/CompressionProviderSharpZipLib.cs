using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.BugReport
{
    /// <summary>
    /// Writes zip archives with SharpZipLib.
    /// </summary>
    internal class CompressionProviderSharpZipLib
    {
        /// <summary>
        /// Writes one zip entry per item (entry name, content) into the stream, which stays open
        /// for the caller.
        /// </summary>
        public void Compress(Stream outputStream, IEnumerable<KeyValuePair<string, byte[]>> entries)
        {
            using (var zipStream = new ZipOutputStream(outputStream) { IsStreamOwner = false })
            {
                foreach (var entry in entries)
                {
                    zipStream.PutNextEntry(new ZipEntry(ZipEntry.CleanName(entry.Key)) { Size = entry.Value.Length });
                    zipStream.Write(entry.Value, 0, entry.Value.Length);
                    zipStream.CloseEntry();
                }
                zipStream.Finish();
            }
        }
    }
}
