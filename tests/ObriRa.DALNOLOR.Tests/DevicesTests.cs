/*
 * Tests the device layer in three ways: DeviceChanges comparing two scans, DeviceControllerImpl
 * reading chambers from a FakeSimServ over loopback TCP, and PrefetchedDeviceData following a lost
 * and regained connection. Connector, controller and PrefetchedDeviceData all share the one
 * ActiveIncidents instance, so an incident raised anywhere in that chain can be asserted here.
 * Each connection test polls until GatewayReady before querying, because readiness is reached
 * after construction and not during it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices.SimServ;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.Profiles;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.States;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.IO;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.Model;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;
using Xunit;
using static ObriRa.DALNOLOR.Tests.Polling;
using LogLevel = ObriRa.DALNOLOR.Simpati.Lib.Globals.Logging.LogLevel;

namespace ObriRa.DALNOLOR.Tests
{
    public class DevicesTests
    {
        /// <summary>
        /// The provider drops every entry, so these tests assert on results and incidents and never
        /// on log output.
        /// </summary>
        private readonly Logger logger = new Logger(new NullLoggingProvider());
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test starts with an empty
        /// incident set.
        /// </summary>
        private readonly ActiveIncidents incidents;

        public DevicesTests()
        {
            incidents = new ActiveIncidents(new DateTimeProvider(), logger);
        }

        [Fact]
        public void ChangesBetweenTwoScansAreFound()
        {
            // A keeps every property and so must land in no list; B differs only in Connected, C
            // only in Name and D only in its profile name, so each is expected in exactly one
            // list.
            var input = new DeviceChanges.CalculateChangesInput
            {
                InitialGateway = NewGateway("4.5"),
                FinalGateway = NewGateway("4.6"),
                InitialChambers = ByIndex(NewChamber(1, "A"), NewChamber(2, "B"), NewChamber(3, "C"), NewChamber(4, "D"), NewChamber(5, "E")),
                // E's index now holds another chamber (G): E is removed and G added.
                FinalChambers = ByIndex(NewChamber(1, "A"), NewChamber(2, "B", connected: false), NewChamber(3, "C", name: "renamed"),
                    NewChamber(4, "D", profileName: "Humidity"), NewChamber(5, "G"), NewChamber(6, "F"))
            };

            var changes = new DeviceChanges().CalculateChanges(input);

            // Nothing fixes the order of added chambers, so the ids are sorted before comparing.
            Assert.Equal(new[] { "F", "G" }, changes.ChambersAdded.Select(c => c.DeviceId).OrderBy(id => id));
            Assert.Equal("E", Assert.Single(changes.ChambersRemoved).DeviceId);
            Assert.Equal("B", Assert.Single(changes.ChambersWithChangedConnections).DeviceId);
            Assert.Equal("C", Assert.Single(changes.ChambersWithChangedMetaData).DeviceId);
            Assert.Equal("D", Assert.Single(changes.ChambersWithChangedProfiles).DeviceId);
            // The two gateways differ only in SimpatiVersion, 4.5 against 4.6, so that field alone
            // has to count as gateway metadata.
            Assert.True(changes.GatewayMetaDataChanged);
        }

        [Fact]
        public void UnusableAndDuplicateSerialsFallBackAndUnsupportedChambersAreLeftOut()
        {
            // Served at indexes 1 to 4: a usable serial, a blank serial, a repeat of the first
            // serial, and a controller type that is not in SupportedControllerTypes, where
            // NewController lists only 28600.
            var chambers = new[] { ("CC-1", 28600), (" ", 28600), ("CC-1", 28600), ("CC-9", 1) };
            using var server = new FakeSimServ(request => FakeSimServ.Answer(request, chambers));
            using var connector = NewConnector(server.Port);
            var controller = NewController(connector);
            WaitFor(() => controller.GatewayReady);

            var result = controller.GetChambers();

            // The unsupported chamber at index 4 is left out, so three indexes remain; index 4
            // appears only in its incident key.
            Assert.Equal(new[] { 1, 2, 3 }, result.Select(c => c.Index));
            Assert.Equal("CC-1", result[0].DeviceId);
            // The first holder of CC-1 keeps it; only the later repeat at index 3 falls back.
            Assert.False(result[0].SerialNumber.FallbackUsed);
            // A fallback id starts with the gateway serial SIM-1 and ends with the chamber index;
            // the middle part is matched only loosely.
            Assert.Matches("^SIM-1-.+-2$", result[1].DeviceId);
            Assert.Matches("^SIM-1-.+-3$", result[2].DeviceId);
            // FakeSimServ.Answer gives each chamber one controller with one profile in °C, so
            // exactly one ControlledValueProfile is expected.
            var profile = Assert.IsType<ControlledValueProfile>(Assert.Single(result[0].Profiles));
            Assert.Equal(("CV_1", "°C"), (profile.UniqueId, profile.Unit));
            // Each key ends with the index of the chamber it concerns: 4 unsupported, 2 blank
            // serial, 3 conflicting serial. Sorting makes the check independent of the order the
            // incidents were raised.
            Assert.Equal(
                new[] { "200_CHAMBER_NOT_SUPPORTED_4", "201_CHAMBER_SERIAL_NOT_SUPPORTED_2", "202_CHAMBER_SERIAL_CONFLICT_3" },
                incidents.Incidents.Keys.Select(k => k.ToString()).OrderBy(k => k));
        }

        [Fact]
        public void UnreadableAnswerThrowsProtocolException()
        {
            // Every request gets a reply line that is not JSON.
            using var server = new FakeSimServ(request => "no json");
            using var connector = NewConnector(server.Port);
            var controller = NewController(connector);
            // The test expects readiness even with unreadable replies, so the failure shows only
            // when a call parses an answer.
            WaitFor(() => controller.GatewayReady);

            Assert.Throws<ProtocolException>(() => connector.GetInstallationInfo());
        }

        [Fact]
        public void LostSimServBecomesIncidentAndClearsOnReconnect()
        {
            var disconnected = new AgentIncidentKey(AgentIncidentCode.SIMPATI_IS_DISCONNECTED);
            using var server = new FakeSimServ(request => FakeSimServ.Answer(request, new[] { ("CC-1", 28600) }));
            using var connector = NewConnector(server.Port);
            var states = new List<ConnectionState>();
            // Records each state change in the order raised, so the full sequence can be checked
            // at the end.
            connector.OnConnectionStateChanged += (sender, e) => states.Add(e.ConnectionState);
            var devices = new PrefetchedDeviceData(NewController(connector), logger, incidents);
            // Shutdown in the finally block stops what Startup began, even when an assertion
            // throws.
            devices.Startup();
            try
            {
                WaitFor(() => devices.GatewayReady && devices.GetChambers().Single().Connected);

                // Stop closes the listener and every open client connection, which the agent has
                // to notice as a lost SimServ.
                server.Stop();
                // Both conditions are polled together, since the incident and the readiness flag
                // change at separate moments.
                WaitFor(() => incidents.Incidents.ContainsKey(disconnected) && !devices.GatewayReady);
                // After the loss the prefetched chamber is still listed but marked disconnected
                // rather than removed.
                Assert.False(devices.GetChambers().Single().Connected);

                // Start binds the port recorded at the first start, so the connector can reconnect
                // with unchanged settings.
                server.Start();
                WaitFor(() => !incidents.Incidents.ContainsKey(disconnected) && devices.GatewayReady);
                // Exactly one disconnect and one reconnect are expected, with no repeated
                // Connected from retries.
                Assert.Equal(new[] { ConnectionState.Connected, ConnectionState.Disconnected, ConnectionState.Connected }, states);
            }
            finally
            {
                devices.Shutdown();
            }
        }

        private AgentToDevicesConnectorSimServImpl NewConnector(int port)
        {
            // Points the connector at the loopback port the FakeSimServ bound.
            var settings = new AppSettings { SimServ = new NetworkSettings { Host = "127.0.0.1", Port = port } };
            return new AgentToDevicesConnectorSimServImpl(new AppConfiguration(settings), logger);
        }

        private DeviceControllerImpl NewController(IAgentToDevicesConnector connector)
        {
            var settings = new AppSettings { SupportedControllerTypes = { 28600 } };
            // A fresh temporary folder per controller, so gatewaysettings.json and the hardware id
            // kept in it never carry over between tests.
            var gatewayConfiguration = new GatewayConfiguration(new ConfigFileProviderImpl(Path.Combine(Directory.CreateTempSubdirectory().FullName, "gatewaysettings.json")));
            return new DeviceControllerImpl(connector, new AppConfiguration(settings), new HardwareIdFactory(gatewayConfiguration), logger, incidents);
        }

        private static Gateway NewGateway(string simpatiVersion) =>
            new Gateway(new GatewaySerialNumber("SIM-1", "hw"), 2, 4, new Versions { SimpatiVersion = simpatiVersion });

        private static Chamber NewChamber(int index, string serial, bool connected = true, string name = "Chamber", string profileName = "Temperature") =>
            new Chamber
            {
                Index = index,
                SerialNumber = new ChamberSerialNumber(serial),
                Name = name,
                Connected = connected,
                Profiles = { new ControlledValueProfile { Index = 1, Name = profileName, UniqueId = "CV_1" } }
            };

        /// <summary>
        /// ToDictionary throws on a repeated index, so each scan passed in must have unique chamber
        /// indexes.
        /// </summary>
        private static Dictionary<int, Chamber> ByIndex(params Chamber[] chambers) => chambers.ToDictionary(c => c.Index);
    }
}
