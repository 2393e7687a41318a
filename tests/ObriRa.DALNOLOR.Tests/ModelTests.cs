/*
 * Checks that the agent's persisted files read back correctly and refuse edits. The priority
 * message queue and the error cache are written, read back by new instances, then changed on disk
 * at one byte offset and read again. A refused file is expected to give an empty result plus an
 * error log line naming SecurityException, captured by RecordingLoggingProvider. Further tests fix
 * Error's hash value and check that gateway settings are kept per deployment stage in
 * gatewaysettings.json together with the hardware id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Azure.Devices.Client;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Caches;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.MessageQueuing;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.RegisteredDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.IO;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.Model;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.IO;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;
using Xunit;
using LogLevel = ObriRa.DALNOLOR.Simpati.Lib.Globals.Logging.LogLevel;

namespace ObriRa.DALNOLOR.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test writes into a folder of its own.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private readonly RecordingLoggingProvider log = new RecordingLoggingProvider();
        /// <summary>
        /// A new Logger on each use, but every one writes to the same recording provider, so all
        /// errors collect in log.
        /// </summary>
        private Logger Logger => new Logger(log);

        [Fact]
        public void MessageQueueSurvivesRestartAndRefusesTamperedFile()
        {
            var path = Path.Combine(folder, "PriorityMessageQueue.bin");
            var queue = NewQueue(path);
            var message = new Message(Encoding.UTF8.GetBytes("{\"temperature\":21.5}"));
            message.Properties["deviceId"] = "CC-100231";
            queue.Enqueue(message);
            // The restore below relies on Dispose having written the queue to path, since nothing
            // else saves it first.
            queue.Dispose();

            var restored = NewQueue(path);
            // Peek leaves the message in place, so the second Peek sees the same message.
            Assert.Equal("{\"temperature\":21.5}", Encoding.UTF8.GetString(restored.Peek().GetBytes()));
            Assert.Equal("CC-100231", restored.Peek().Properties["deviceId"]);

            // The replacement has the same length, so the file keeps its size and layout and only
            // a content check can notice the change.
            Tamper(path, "21.5", "99.5");
            // A tampered file loads as an empty queue instead of throwing.
            Assert.Equal(0, NewQueue(path).Count);
            Assert.Contains(log.Lines, line => line.Contains("SecurityException"));
        }

        [Fact]
        public void ErrorCacheSurvivesRestartAndRefusesTamperedFile()
        {
            var path = Path.Combine(folder, "ErrorCache.bin");
            var cache = new ErrorCache(new ErrorCacheSerializer(new SerializedBinaryObjectFile(path)), Logger);
            cache.Put(1, new Error(1203, "Water tank level low", Severity.Warning, Source.Controller));
            // Unlike the queue, this cache is saved by Persist and loaded by Restore, and both are
            // called explicitly.
            cache.Persist();

            var restored = new ErrorCache(new ErrorCacheSerializer(new SerializedBinaryObjectFile(path)), Logger);
            restored.Restore();
            Assert.True(restored.Contains(1, 1203));
            // No error for the intact file, so the SecurityException line found later can only
            // come from the tampered read.
            Assert.Empty(log.Lines);

            Tamper(path, "low", "LOW");
            var tampered = new ErrorCache(new ErrorCacheSerializer(new SerializedBinaryObjectFile(path)), Logger);
            tampered.Restore();
            Assert.False(tampered.Contains(1, 1203));
            Assert.Contains(log.Lines, line => line.Contains("SecurityException"));
        }

        [Fact]
        public void ErrorHashIsFixedAcrossProcesses()
        {
            // The cache file is signed with this hash, so it must not depend on the process's
            // randomized string hashing.
            Assert.Equal(277817964, new Error(1203, "Water tank level low", Severity.Warning, Source.Controller).GetHashCode());
        }

        [Fact]
        public void GatewaySettingsAreStoredPerStageWithTheHardwareIdKept()
        {
            var path = Path.Combine(folder, "gatewaysettings.json");
            var configuration = new GatewayConfiguration(new ConfigFileProviderImpl(path));
            // Asking for the hardware id first; the test expects it kept in the file so the reread
            // returns the same value.
            var hardwareId = new HardwareIdFactory(configuration).Get();
            var settings = configuration[DeploymentStage.Preview];
            settings.AddOrUpdate(new RegisteredGateway("simpati-gateway-SIM-1", "gw-1", "hub.example", "token", "tenant-1"));
            // The settings are assigned back through the indexer, and the reread below depends on
            // that assignment writing the file.
            configuration[DeploymentStage.Preview] = settings;

            var reread = new GatewayConfiguration(new ConfigFileProviderImpl(path));
            Assert.False(string.IsNullOrEmpty(hardwareId));
            Assert.Equal(hardwareId, new HardwareIdFactory(reread).Get());
            Assert.Equal("tenant-1", reread[DeploymentStage.Preview]["simpati-gateway-SIM-1"].TenantId);
            // A gateway registered under Preview must not show up under Production.
            Assert.False(reread[DeploymentStage.Production].IsRegistered("simpati-gateway-SIM-1"));
            // The stage is written by its name, not as a number.
            Assert.Contains("\"Preview\"", File.ReadAllText(path));
        }

        private MessageQueue NewQueue(string path)
        {
            var serializer = new MessageQueueSerializerBinaryImpl(new SerializedBinaryObjectFile(path));
            return new MessageQueue(serializer, Logger, new ActiveIncidents(new DateTimeProvider(), Logger));
        }

        /// <summary>
        /// Overwrites the first occurrence of original with replacement at the same offset; the
        /// callers pass strings of equal length, so no neighbouring bytes change.
        /// </summary>
        private static void Tamper(string path, string original, string replacement)
        {
            var bytes = File.ReadAllBytes(path);
            // Latin1 maps each byte to one char, so the index found is the byte offset.
            var at = Encoding.Latin1.GetString(bytes).IndexOf(original, StringComparison.Ordinal);
            // Fails early if the text is not found in the file at all.
            Assert.True(at >= 0);
            Encoding.Latin1.GetBytes(replacement).CopyTo(bytes, at);
            File.WriteAllBytes(path, bytes);
        }

        private class RecordingLoggingProvider : ILoggingProvider
        {
            public List<string> Lines { get; } = new List<string>();

            public void Log(string module, LogLevel logLevel, string message, object context = null)
            {
                // Only Error entries are kept, so the Empty check ignores info and warning output.
                if (logLevel == LogLevel.Error)
                    Lines.Add(message);
            }

            public void LogTruncated(string module, LogLevel logLevel, string message, int maxChars)
            {
            }
        }
    }
}
