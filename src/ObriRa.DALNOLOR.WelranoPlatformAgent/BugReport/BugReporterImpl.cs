/*
 * Packs a diagnostic zip into a caller-supplied stream and returns a file name for it. The method
 * gathers three things. The first is the health summary, agent status and service status,
 * serialized together as one JSON object. The second is the current chamber list from the device
 * controller's GetChambers, as a second JSON file. The third is every .log file found under the
 * relative logs folder. All entries are handed to the compression provider in one call. The
 * returned name only depends on the clock; it is not written into the zip.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Health;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Services;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Json;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.BugReport
{
    /// <summary>
    /// Builds the diagnostic report: the health status and the chambers as JSON, and the agent's
    /// log files (logs/*.log in the working folder), in one zip.
    /// </summary>
    internal class BugReporterImpl : IBugReporter
    {
        private readonly HealthStatusBuilder healthStatusBuilder;
        private readonly IJsonConverter jsonConverter;
        private readonly CompressionProviderSharpZipLib compressionProvider;
        private readonly ServiceContainer serviceContainer;
        private readonly IDateTimeProvider dateTimeProvider;

        public BugReporterImpl(HealthStatusBuilder healthStatusBuilder, IJsonConverter jsonConverter, CompressionProviderSharpZipLib compressionProvider, ServiceContainer serviceContainer, IDateTimeProvider dateTimeProvider)
        {
            this.healthStatusBuilder = healthStatusBuilder;
            this.jsonConverter = jsonConverter;
            this.compressionProvider = compressionProvider;
            this.serviceContainer = serviceContainer;
            this.dateTimeProvider = dateTimeProvider;
        }

        /// <summary>
        /// The caller owns outputStream and chooses where it goes; the zip is written into it
        /// before the suggested file name is returned, and nothing here closes or rewinds it.
        /// </summary>
        public string CreateDiagnosticReport(Stream outputStream)
        {
            var healthStatus = new
            {
                Summary = healthStatusBuilder.GetAgentHealthSummary(),
                AgentStatus = healthStatusBuilder.GetAgentStatus(),
                ServiceStatus = healthStatusBuilder.GetServiceStatus()
            };
            var entries = new List<KeyValuePair<string, byte[]>>
            {
                new KeyValuePair<string, byte[]>("HealthStatus.json", Encoding.UTF8.GetBytes(jsonConverter.Serialize(healthStatus))),
                new KeyValuePair<string, byte[]>("Chambers.json", Encoding.UTF8.GetBytes(jsonConverter.Serialize(serviceContainer.DeviceController.GetChambers())))
            };
            // "logs" is resolved against the process's current directory, so a missing folder
            // simply yields a zip with only the two JSON entries.
            if (Directory.Exists("logs"))
            {
                foreach (var logFile in Directory.GetFiles("logs", "*.log"))
                {
                    // Entries keep only the file name under a "logs/" prefix, so subfolders of
                    // logs are never scanned and their files never appear.
                    entries.Add(new KeyValuePair<string, byte[]>("logs/" + Path.GetFileName(logFile), ReadSharedFile(logFile)));
                }
            }

            compressionProvider.Compress(outputStream, entries);
            // The name is built from UTC time to the second, in the form
            // DiagnosticReport_yyyyMMdd_HHmmss.zip, so two reports within the same second get the
            // same name.
            return $"DiagnosticReport_{dateTimeProvider.UtcNow:yyyyMMdd_HHmmss}.zip";
        }

        /// <summary>
        /// The logger keeps the current log file open for writing, so it is read with sharing.
        /// </summary>
        private static byte[] ReadSharedFile(string path)
        {
            // Without FileShare.ReadWrite the open would fail while the logger holds the file for
            // writing; FileShare.Delete also lets the logger roll or delete the file while it is
            // being copied.
            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var content = new MemoryStream())
            {
                file.CopyTo(content);
                return content.ToArray();
            }
        }
    }
}
