/*
 * Exercises the agent's services built by ServiceContainer against in-memory fakes. FakeDevices
 * serves one chamber, with telemetry and operating info looked up by chamber index. FakeCloud
 * records every telemetry set, mode and state, and error it is handed, so the assertions can read
 * them back. xUnit creates a new instance for every test, so the chamber, incidents and container
 * set up in the constructor are never shared between tests. Most tests call a service's Execute
 * several times through RunEvents and change devices between the calls to simulate a changing
 * chamber. They then compare what reached the cloud with the expected sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using ObriRa.DALNOLOR.Simpati.Lib.Globals;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Caches;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Constants;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.Interfaces;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.Measurements;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Health;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents.Exceptions;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Services;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Timers.Archiving;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.IO;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.Model;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.IO;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Json;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Controllers;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Web.Services;
using Xunit;
using LogLevel = ObriRa.DALNOLOR.Simpati.Lib.Globals.Logging.LogLevel;

namespace ObriRa.DALNOLOR.Tests
{
    public class ServicesTests
    {
        /// <summary>
        /// Device double shared by the container and the tests; tests swap entries in its Telemetry
        /// and OpInfo between service runs to simulate changes on the chamber.
        /// </summary>
        private readonly FakeDevices devices = new FakeDevices();
        /// <summary>
        /// Cloud double whose recorded lists are the output every service test asserts on; Offline
        /// lets a test make chamber connects fail.
        /// </summary>
        private readonly FakeCloud cloud = new FakeCloud();
        /// <summary>
        /// Logger over a NullLoggingProvider, handed to the incidents, the container, caches and
        /// the archiving timer built here.
        /// </summary>
        private readonly Logger logger = new Logger(new NullLoggingProvider());
        /// <summary>
        /// Assigned in the constructor because it needs logger; tests read it for incidents raised
        /// by the services or add incidents to it themselves.
        /// </summary>
        private readonly ActiveIncidents incidents;
        private readonly ServiceContainer container;
        /// <summary>
        /// The only chamber under test, at index 1, which is the key into devices.Telemetry and
        /// devices.OpInfo. Its serial CC-1 is reused by the archiving timer test, and the error
        /// test edits its Errors list directly.
        /// </summary>
        private readonly Chamber chamber = new Chamber { Index = 1, SerialNumber = new ChamberSerialNumber("CC-1"), Connected = true, ArchivingRateInSeconds = 3600 };

        public ServicesTests()
        {
            incidents = new ActiveIncidents(new DateTimeProvider(), logger);
            // Only the hot-data interval is set, to 30 seconds; TimersStartedTwiceAreAllStopped
            // builds a second container with 1 second instead.
            var appConfiguration = new AppConfiguration(new AppSettings { TelemetryHotDataIntervalSeconds = 30 });
            container = new ServiceContainer(logger, incidents, appConfiguration, devices, cloud);
            // Starting state for every test: profile T1 with set point 20 and warn limit 0..5, in
            // Manual mode; the info-event expectations below count from these numbers.
            devices.Chambers.Add(chamber);
            devices.Telemetry[1] = Telemetry("T1", 20, 5);
            devices.OpInfo[1] = new ChamberOperatingInfo { OperatingMode = ChamberOperationModes.Manual };
        }

        [Fact]
        public void TimersFiredOnceSendMonitoringTelemetry()
        {
            // The finally stops every timer even if the once-run throws, so no timer keeps running
            // after the test ends.
            try
            {
                container.TimersService.Execute(new TimersService.TimersServiceExecutionArgs(TimerNames.cold, TimerOptions.once));
            }
            finally
            {
                container.TimersService.Execute(new TimersService.TimersServiceExecutionArgs(TimerNames.all, TimerOptions.stop));
            }

            // Exactly one telemetry set is expected, of type Monitoring, carrying the single T1
            // measurement that FakeDevices serves.
            var sent = Assert.Single(cloud.Telemetry);
            Assert.Equal(TelemetryDataSetType.Monitoring, sent.Type);
            Assert.Equal("T1", sent.Measurements.Single().ProfileId);
        }

        [Fact]
        public void TimersStartedTwiceAreAllStopped()
        {
            // The timer is started twice before one stop; if the second start left a timer the
            // stop did not reach, the 1.5 second sleep gives it time to post telemetry, which the
            // empty assertion rules out.
            var timers = new ServiceContainer(logger, incidents, new AppConfiguration(new AppSettings { TelemetryHotDataIntervalSeconds = 1 }), devices, cloud).TimersService;
            timers.Execute(new TimersService.TimersServiceExecutionArgs(TimerNames.cold, TimerOptions.start));
            timers.Execute(new TimersService.TimersServiceExecutionArgs(TimerNames.cold, TimerOptions.start));
            timers.Execute(new TimersService.TimersServiceExecutionArgs(TimerNames.cold, TimerOptions.stop));
            Thread.Sleep(1500);

            Assert.Empty(cloud.Telemetry);
        }

        [Fact]
        public void ChamberOnlineWhoseConnectFailsBecomesAnIncident()
        {
            // Raising ChambersWithChangedConnections while FakeCloud.Connect(Chamber) throws
            // CloudIsDisconnectedException; the test expects ConnectService to record the failure
            // as a CLOUD_IS_DISCONNECTED incident rather than let it escape.
            var listener = new FakeChanges();
            container.ConnectService.DeviceChangesListener = listener;
            cloud.Offline = true;
            listener.Online(chamber);

            // Polled with a limit of 5 because the test does not assume the listener's handler
            // finishes before Online returns.
            Polling.WaitFor(() => incidents.Incidents.ContainsKey(new AgentIncidentKey(AgentIncidentCode.CLOUD_IS_DISCONNECTED)), 5);
        }

        [Fact]
        public void StartAfterPauseIsSentAsContinued()
        {
            // Paused Auto first, then running Auto; the third run repeats the same state and must
            // send nothing.
            devices.OpInfo[1] = new ChamberOperatingInfo { OperatingMode = ChamberOperationModes.Auto | ChamberOperationModes.Paused };
            RunEvents(container.StateService);
            devices.OpInfo[1] = new ChamberOperatingInfo { OperatingMode = ChamberOperationModes.Auto, OperatingState = ChamberOperationStates.Run };
            RunEvents(container.StateService);
            RunEvents(container.StateService);

            // Two states only, and the run after a pause is reported as continued rather than as a
            // fresh start.
            Assert.Equal(new[] { "auto/paused", "auto/continued" }, cloud.States.Select(state => state.ToString()));
        }

        [Fact]
        public void SetPointAndLimitChangesOutsideAutoModeGiveInfoEvents()
        {
            // The first run only records the baseline, set point 20 and warn 0..5; nothing is
            // sent.
            RunEvents(container.InfoEventService);
            // In Manual mode, set point 20 to 22.5 and warn max 5 to 6 each give one Info event.
            devices.Telemetry[1] = Telemetry("T1", 22.5, 6);
            RunEvents(container.InfoEventService);
            // In Auto mode, the change of set point to 30 gives no event. It still becomes the
            // baseline, since the next run keeps 30 and no 22.50 -> 30.00 event appears.
            devices.OpInfo[1] = new ChamberOperatingInfo { OperatingMode = ChamberOperationModes.Auto };
            devices.Telemetry[1] = Telemetry("T1", 30, 6);
            RunEvents(container.InfoEventService);
            // A warning limit that goes and an alarm limit that comes
            devices.OpInfo[1] = new ChamberOperatingInfo { OperatingMode = ChamberOperationModes.Manual };
            // Warn limit removed and alarm limit -5..90 added; a missing value prints as empty
            // text and present values with two decimals.
            devices.Telemetry[1] = new TelemetryDataSet { Measurements = new List<Measurement> { new ControlledValueMeasurement { ProfileId = "T1", SetPoint = 30, AlarmLimit = new Limit { Min = -5, Max = 90 } } } };
            RunEvents(container.InfoEventService);

            // Order expected within one run: set point before limits, Min before Max, warn limits
            // before alarm limits.
            Assert.Equal(new[] { "T1 SetPoint changed 20.00 -> 22.50", "T1 WarnMax changed 5.00 -> 6.00", "T1 WarnMin changed 0.00 -> ", "T1 WarnMax changed 6.00 -> ",
                "T1 AlarmMin changed  -> -5.00", "T1 AlarmMax changed  -> 90.00" }, cloud.Errors.Select(error => error.Text));
            Assert.All(cloud.Errors, error => Assert.Equal(Severity.Info, error.Severity));
        }

        [Fact]
        public void ChangedProfileStructureGivesOnlyTheStructureEvent()
        {
            // Switching the profile from T1 to T2 also changes set point and warn max. Only the
            // structure event is expected, so a structure change suppresses the per-value events
            // for that run.
            RunEvents(container.InfoEventService);
            devices.Telemetry[1] = Telemetry("T2", 22.5, 6);
            RunEvents(container.InfoEventService);

            Assert.Equal((int)MSG_ID.WPAGENT_PROFILE_STRUCTURE_CHANGED, Assert.Single(cloud.Errors).Id);
        }

        [Fact]
        public void ErrorsAreSentOnceWhenNewAndOnceWhenResolvedAcrossARestart()
        {
            // A new temp folder, so the cache file starts absent and the restarted service reads
            // only what this test wrote.
            var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "ErrorCache.bin");
            // Error 17 stays active over two runs and is expected to be sent once, unresolved.
            chamber.Errors.Add(new Error(17, "Door open", Severity.Alarm, Source.Controller));
            var errorService = NewErrorService(path);
            RunEvents(errorService);
            RunEvents(errorService);

            // A new ErrorService restored from the same file sees 17 gone and must send it once as
            // resolved; only the persisted cache tells it that 17 was sent before.
            chamber.Errors.Clear();
            var restarted = NewErrorService(path);
            RunEvents(restarted);
            RunEvents(restarted);

            Assert.Equal(new[] { (17, false), (17, true) }, cloud.Errors.Select(error => (error.Id, error.Resolved)));
        }

        [Fact]
        public void NextArchivingTimeLiesOnTheIntervalsGrid()
        {
            var timer = new TelemetryColdDataTimer(container.TelemetryDataService, logger, "CC-1", 60, devices);

            // 10:00:30.700 with 60 s goes to the next minute, 10:01:00. A time already on the
            // grid, 10:01:00, moves a full interval to 10:02:00. 1 ms past 10:00 with 900 s gives
            // 10:15:00, and an interval of 0 throws.
            Assert.Equal(new DateTime(2024, 5, 1, 10, 1, 0), timer.GetNextExecutionTime(new DateTime(2024, 5, 1, 10, 0, 30, 700), 60));
            Assert.Equal(new DateTime(2024, 5, 1, 10, 2, 0), timer.GetNextExecutionTime(new DateTime(2024, 5, 1, 10, 1, 0), 60));
            Assert.Equal(new DateTime(2024, 5, 1, 10, 15, 0), timer.GetNextExecutionTime(new DateTime(2024, 5, 1, 10, 0, 0, 1), 900));
            Assert.Throws<ArgumentOutOfRangeException>(() => timer.GetNextExecutionTime(DateTime.UtcNow, 0));
        }

        [Fact]
        public void HealthSummaryApiCarriesNotRegisteredIncidentWithConfigurationLink()
        {
            // One error incident and one info incident; Value is expected to be Error, with one
            // entry in each list.
            incidents.AddIncidentAndLog(new GatewayNotRegisteredException("simpati-gateway-42"));
            incidents.AddIncidentAndLog(new InfoIncident(AgentIncidentCode.STARTUP_CONNECTING_TO_DEVICES, "Connecting to devices."));
            // The builder gets the container, null and the incidents; the HealthStatus adapter
            // hands it to the controller.
            var controller = new AgentHealthSummaryController(new HealthStatus(new HealthStatusBuilder(container, null, incidents)));

            // Serialised and parsed again, so the assertions check the JSON property names the API
            // returns.
            using var json = JsonDocument.Parse(JsonSerializer.Serialize(controller.Get()));

            var summary = json.RootElement.GetProperty("HealthSummary");
            Assert.Equal("Error", json.RootElement.GetProperty("Value").GetString());
            Assert.Equal("The gateway simpati-gateway-42 is not registered. Register it on the page <a href=\"Configuration\">Configuration</a>.",
                Assert.Single(summary.GetProperty("ErrorIncidentsByLatest").EnumerateArray()).GetProperty("Text").GetString());
            Assert.Single(summary.GetProperty("InfoIncidentsByLatest").EnumerateArray());
        }

        private void RunEvents(Service service)
        {
            // Every service here is run with InfoEventServiceExecutionArgs holding a new copy of
            // the chamber list; the Chamber objects in it are the ones tests edit.
            service.Execute(new InfoEventService.InfoEventServiceExecutionArgs(devices.GetChambers()));
        }

        private ErrorService NewErrorService(string path)
        {
            // Restore loads what the file holds before the service is built, which is how the
            // second instance in the error test knows about earlier sends.
            var cache = new ErrorCache(new ErrorCacheSerializer(new SerializedBinaryObjectFile(path)), logger);
            cache.Restore();
            return new ErrorService(container, logger, incidents, devices, cloud, cache);
        }

        private static TelemetryDataSet Telemetry(string profileId, double setPoint, double warnMax)
        {
            // One controlled-value measurement with warn limit 0..warnMax; the info-event tests
            // vary setPoint and warnMax through it.
            var measurement = new ControlledValueMeasurement { ProfileId = profileId, SetPoint = setPoint, WarnLimit = new Limit { Min = 0, Max = warnMax } };
            return new TelemetryDataSet { Measurements = new List<Measurement> { measurement } };
        }

        /// <summary>
        /// Adapter giving HealthStatusBuilder the IHealthStatusService shape the controller needs;
        /// each member calls the builder.
        /// </summary>
        private class HealthStatus : IHealthStatusService
        {
            private readonly HealthStatusBuilder builder;
            public HealthStatus(HealthStatusBuilder builder) => this.builder = builder;
            public AgentHealthSummaryIndicator GetAgentHealthSummary() => builder.GetAgentHealthSummary();
            public IEnumerable<HealthStatusIndicator> GetAllAgentHealthStatus() => builder.GetAgentStatus();
            public IEnumerable<ServiceHealthStatusIndicator> GetAllServiceHealthStatus() => builder.GetServiceStatus();
        }

        /// <summary>
        /// Device double: lookups read Chambers, Telemetry and OpInfo by chamber index, commands do
        /// nothing, and the gateway is always ready but GetGateway returns null.
        /// </summary>
        private class FakeDevices : IDeviceController
        {
            public readonly List<Chamber> Chambers = new List<Chamber>();
            public readonly Dictionary<int, TelemetryDataSet> Telemetry = new Dictionary<int, TelemetryDataSet>();
            public readonly Dictionary<int, ChamberOperatingInfo> OpInfo = new Dictionary<int, ChamberOperatingInfo>();
            public bool GatewayReady => true;
            public event EventHandler<bool> GatewayReadyChanged { add { } remove { } }
            public Gateway GetGateway() => null;
            /// <summary>
            /// A new list each call, so callers cannot change Chambers, though the Chamber objects
            /// in it are shared.
            /// </summary>
            public List<Chamber> GetChambers() => new List<Chamber>(Chambers);
            public List<Device> GetAllDevices() => Chambers.Cast<Device>().ToList();
            public List<Chamber> GetChambersSlim() => GetChambers();
            public Chamber GetChamber(ChamberSerialNumber serialNumber) => Chambers.Find(c => c.SerialNumber.Equals(serialNumber));
            public Chamber GetChamber(int index) => Chambers.Find(c => c.Index == index);
            /// <summary>
            /// A chamber index with no entry gives null.
            /// </summary>
            public TelemetryDataSet GetTelemetryDataSet(Chamber chamber) => Telemetry.GetValueOrDefault(chamber.Index);
            public ChamberOperatingInfo GetChamberOperatingInfo(int chamberIndex) => OpInfo.GetValueOrDefault(chamberIndex);
            public void StartChamber(int index) { }
            public bool IsChamberStarted(int index) => false;
            public void StopChamber(int index) { }
            public bool IsChamberStopped(int index) => false;
            public void SetControlledValue(int chamberIndex, int profileIndex, double value) { }
            public void Dispose() { }
        }

        /// <summary>
        /// Only ChambersWithChangedConnections keeps subscribers; the other events accept and drop
        /// them. Online raises it by hand.
        /// </summary>
        private class FakeChanges : IDeviceChangesListener
        {
            public event EventHandler<Chamber> ChamberAdded { add { } remove { } }
            public event EventHandler<Chamber> ChamberRemoved { add { } remove { } }
            public event EventHandler<ChamberListChangedEventArgs> ChamberListChanged { add { } remove { } }
            public event EventHandler<Chamber> ChamberProfileChanged { add { } remove { } }
            public event EventHandler<Chamber> ChamberMetaDataChanged { add { } remove { } }
            public event EventHandler<Gateway> GatewayMetaDataChanged { add { } remove { } }
            public event EventHandler<Chamber> ChambersWithChangedConnections;
            public void Online(Chamber chamber) => ChambersWithChangedConnections?.Invoke(this, chamber);
        }

        /// <summary>
        /// Cloud double: records sent telemetry, states and errors; Offline makes Connect(Chamber)
        /// throw; every other call does nothing.
        /// </summary>
        private class FakeCloud : IAgentToCloudConnector
        {
            public readonly List<TelemetryDataSet> Telemetry = new List<TelemetryDataSet>();
            public readonly List<ModeAndState> States = new List<ModeAndState>();
            public readonly List<Error> Errors = new List<Error>();
            public bool Offline;
            public event EventHandler<List<string>> DeviceRegistrationCompleted { add { } remove { } }
            public void Connect(Gateway gateway) { }
            public void Connect(Chamber chamber) { if (Offline) throw new CloudIsDisconnectedException(); }
            public void Disconnect(Gateway gateway) { }
            public void Disconnect(Chamber chamber) { }
            public void Register(Chamber chamber) { }
            public void Unregister(Chamber chamber) { }
            public void RegisterAll(string gatewayDeviceId, List<Chamber> chambers) { }
            public void ReportRegisteredDevices(string gatewayDeviceId, List<Chamber> allChambers) { }
            public void PublishMetaData(Gateway gateway) { }
            public void PublishMetaData(Chamber chamber) { }
            public void PublishProfiles(Chamber chamber) { }
            /// <summary>
            /// Stores a copy that includes Resolved, so a later change to the Error object the
            /// service sent cannot alter what the test recorded.
            /// </summary>
            public void SendError(Chamber chamber, Error error) => Errors.Add(new Error(error.Id, error.Text, error.Severity, error.Source) { Resolved = error.Resolved });
            public void SendModeAndState(Chamber chamber, ModeAndState modeAndState) => States.Add(modeAndState);
            public void SendTelemetryDataSet(Chamber chamber, TelemetryDataSet telemetryDataSet) => Telemetry.Add(telemetryDataSet);
            public void ProcessEventQueue() { }
            public void Dispose() { }
        }
    }
}
