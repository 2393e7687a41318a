using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Azure.Devices.Client;
using ObriRa.DALNOLOR.WelranoPlatformAgent;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.MessageQueuing;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.ProcessHandler;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.RegisteredDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents.Exceptions;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.IO;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.Model;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.IO;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;
using Xunit;

namespace ObriRa.DALNOLOR.Tests
{
    /// <summary>
    /// The Azure connector composed as IotGatewayRoot composes it, on the IoT Hub stand-in.
    /// </summary>
    [Collection("IotHubStandIn")]
    public class CloudTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so every test starts in an empty folder, deleted
        /// again in Dispose.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("cloud").FullName;
        private readonly Logger logger = new Logger(new LoggingProviderLog4NetImpl());
        private readonly Chamber chamber = new Chamber
        {
            SerialNumber = new ChamberSerialNumber("CH-" + Guid.NewGuid().ToString("N")),
            GatewaySerialNumber = new GatewaySerialNumber("SIM-1", "hw"),
            Name = "Chamber 1",
            Connected = true
        };

        public CloudTests()
        {
            IotHubStandIn.Folder = folder;
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private sealed class Composition
        {
            internal AgentToCloudConnectorAzureImpl Connector;
            internal ActiveIncidents Incidents;
            internal MessageQueue Queue;
        }

        private Composition Compose(DeploymentStage registeredStage = DeploymentStage.Development)
        {
            // The app always runs as Development, while the gateway is registered under
            // registeredStage; passing Production therefore leaves Development without this
            // gateway.
            var appConfiguration = new AppConfiguration(new AppSettings { DeploymentStage = DeploymentStage.Development });
            var gatewayConfiguration = new GatewayConfiguration(new ConfigFileProviderImpl(Path.Combine(folder, "gatewaysettings.json")));
            var settings = gatewayConfiguration[registeredStage];
            settings.AddOrUpdate(new RegisteredGateway(chamber.GatewayDeviceId, "gw-on-hub", "hub.local", "gw-token", "tenant-1"));
            gatewayConfiguration[registeredStage] = settings;

            var dateTimeProvider = new DateTimeProvider();
            var composition = new Composition { Incidents = new ActiveIncidents(dateTimeProvider, logger) };
            var cache = new AzureDeviceClientCache(appConfiguration, gatewayConfiguration, logger);
            // The queue lives in PriorityMessageQueue.bin inside the test folder; the restart test
            // relies on a second Compose reading what the first left there.
            composition.Queue = new MessageQueue(new MessageQueueSerializerBinaryImpl(new SerializedBinaryObjectFile(Path.Combine(folder, "PriorityMessageQueue.bin"))), logger, composition.Incidents);
            var sendEventHandler = new SendEventHandler(cache, composition.Queue, new SendEventStatistics(dateTimeProvider), new AzureDataSerializer(IotGatewayRoot.AzureJsonConverter), composition.Incidents, logger);
            composition.Connector = new AgentToCloudConnectorAzureImpl(sendEventHandler, new RegistrationProcessHandler(cache, logger),
                new PublishMetaDataHandler(cache, logger), new ConnectHandler(cache, logger));
            return composition;
        }

        private void Register(Composition composition)
        {
            var registered = new ManualResetEventSlim();
            List<string> registeredIds = null;
            composition.Connector.DeviceRegistrationCompleted += (sender, ids) => { registeredIds = ids; registered.Set(); };
            composition.Connector.RegisterAll(chamber.GatewayDeviceId, new List<Chamber> { chamber });
            Assert.True(registered.Wait(5000), "setChamberConnections was not invoked");
            Assert.Equal(new[] { chamber.DeviceId }, registeredIds);
        }

        private string[] HubLines(string deviceId, string type)
        {
            var log = Path.Combine(folder, IotHubStandIn.EventLogFileName);
            return File.Exists(log) ? File.ReadAllLines(log).Where(line => line.Contains($"\"deviceId\":\"{deviceId}\"") && line.Contains($"\"type\":\"{type}\"")).ToArray() : new string[0];
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Polls every 50 ms for up to 5 seconds and returns one last check, so a condition met
            // right at the deadline still counts.
            var until = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < until) Thread.Sleep(50);
            return condition();
        }

        [Fact]
        public void ChamberTokensComeThroughSetChamberConnectionsAndCarryTheChambersEvents()
        {
            var composition = Compose();
            Register(composition);
            // One registration sends exactly one token request, logged under the gateway's hub
            // device id gw-on-hub.
            Assert.Single(HubLines("gw-on-hub", "chamber-token-request"));

            composition.Connector.SendModeAndState(chamber, new ModeAndState { Mode = ChamberMode.manual, State = ChamberState.started });
            // The status event may be logged after SendModeAndState returns, so the test polls for
            // it under the chamber's own device id with state started.
            Assert.True(WaitFor(() => HubLines(chamber.DeviceId, "status-event").Any(line => line.Contains("\"state\":\"started\""))));
        }

        [Fact]
        public void GatewayRegisteredForAnotherStageIsNotRegistered()
        {
            var composition = Compose(DeploymentStage.Production);
            // Registered only for Production while the app runs as Development, so RegisterAll
            // throws, keyed by the gateway's device id.
            var e = Assert.Throws<GatewayNotRegisteredException>(() => composition.Connector.RegisterAll(chamber.GatewayDeviceId, new List<Chamber> { chamber }));
            Assert.Equal(new AgentIncidentKey(AgentIncidentCode.GATEWAY_NOT_REGISTERED, chamber.GatewayDeviceId), e.Key);
        }

        [Fact]
        public void EventFailedWhileHubOfflineIsPersistedAndResentAfterRestart()
        {
            var first = Compose();
            Register(first);
            File.WriteAllText(Path.Combine(folder, IotHubStandIn.OfflineFileName), "");
            first.Connector.SendError(chamber, new Error(4711, "Door open", Severity.Alarm, Source.Controller));
            // The failed send must end in a CLOUD_IS_DISCONNECTED incident.
            Assert.True(WaitFor(() => first.Incidents.Incidents.ContainsKey(new AgentIncidentKey(AgentIncidentCode.CLOUD_IS_DISCONNECTED))));
            first.Connector.Dispose();
            Assert.Empty(HubLines(chamber.DeviceId, "error-event"));

            File.Delete(Path.Combine(folder, IotHubStandIn.OfflineFileName));
            var second = Compose();
            // The new stack on the same folder loads the one unsent event persisted by the first.
            Assert.Equal(1, second.Queue.Count);
            Register(second);
            // Resending comes after Register, so the chamber has its token; the queue must then
            // drain and the hub must log exactly one error event with the original text.
            second.Connector.ProcessEventQueue();
            Assert.True(WaitFor(() => second.Queue.Count == 0));
            Assert.Contains("Door open", Assert.Single(HubLines(chamber.DeviceId, "error-event")));
        }

        /// <summary>
        /// Replaces the four statistics that CanProcessUnsentEvents reads with settable fields; the
        /// defaults (one failed event, queue emptied and last error two minutes ago, link stable)
        /// are the case that allows a resend.
        /// </summary>
        private class FakeStatistics : SendEventStatistics
        {
            internal int Failed = 1;
            internal DateTime Emptied = DateTime.Now.AddMinutes(-2);
            internal DateTime Error = DateTime.Now.AddMinutes(-2);
            internal bool Stable = true;

            public FakeStatistics() : base(new DateTimeProvider()) { }

            internal override int NumEventsFailedSinceEmptyQueue => Failed;
            internal override DateTime LastTimeQueueEmptied => Emptied;
            internal override DateTime LastTimeHadError => Error;
            internal override bool IsCommunicationStable => Stable;
        }

        [Fact]
        public void QueueIsResentOnlyWhenTheLinkIsStableAndQuiet()
        {
            var statistics = new FakeStatistics();
            var incidents = new ActiveIncidents(new DateTimeProvider(), logger);
            var queue = new MessageQueue(new MessageQueueSerializerBinaryImpl(new SerializedBinaryObjectFile(Path.Combine(folder, "q.bin"))), logger, incidents);
            var handler = new SendEventHandler(null, queue, statistics, null, incidents, logger);
            Assert.True(handler.CanProcessUnsentEvents);

            // Each step breaks one condition and restores it: an unstable link, an error 30
            // seconds ago, a queue emptied 30 seconds ago, then no failed events; any one of these
            // blocks the resend.
            statistics.Stable = false;
            Assert.False(handler.CanProcessUnsentEvents);
            statistics.Stable = true;
            statistics.Error = DateTime.Now.AddSeconds(-30);
            Assert.False(handler.CanProcessUnsentEvents);
            statistics.Error = DateTime.Now.AddMinutes(-2);
            statistics.Emptied = DateTime.Now.AddSeconds(-30);
            Assert.False(handler.CanProcessUnsentEvents);
            statistics.Emptied = DateTime.Now.AddMinutes(-2);
            statistics.Failed = 0;
            Assert.False(handler.CanProcessUnsentEvents);
            queue.Dispose();
        }

        private class Clock : IDateTimeProvider
        {
            public DateTime Now { get; set; } = DateTime.Now;
            public DateTime UtcNow => Now.ToUniversalTime();
        }

        [Fact]
        public void CommunicationIsStableAfterTenSuccessesOrOneSuccessTenMinutesAfterAnError()
        {
            var clock = new Clock();
            var statistics = new SendEventStatistics(clock);
            var changes = new List<bool>();
            statistics.CommunicationStableChanged += (sender, stable) => changes.Add(stable);
            var message = new Message(new byte[0]);
            // Each send reports its start and then its result, as a real send would.
            void Send(bool success)
            {
                statistics.OnSendStarted(message);
                statistics.OnSendMessageCompleted(message, success);
            }

            // A failure followed by nine successes is not yet stable; the tenth success makes it
            // stable. A new failure makes it unstable, and 11 minutes later one success is enough
            // again. The handler sees only three changes, so the event fires on changes, not on
            // every send.
            Send(false);
            for (int i = 0; i < 9; i++) Send(true);
            Assert.False(statistics.IsCommunicationStable);
            Send(true);
            Assert.True(statistics.IsCommunicationStable);
            Send(false);
            Assert.False(statistics.IsCommunicationStable);
            clock.Now = clock.Now.AddMinutes(11);
            Send(true);
            Assert.True(statistics.IsCommunicationStable);
            Assert.Equal(new[] { true, false, true }, changes);
        }
    }
}
