/*
 * Runs the web console and the agent in-process against a FakeSimServ and checks the order of hub
 * messages at startup, the pages and APIs, the diagnostic report, log housekeeping and shutdown.
 * RunningProgram prepares the process-wide state the program reads (appsettings.json beside the
 * binaries, the working folder, static fields), starts the host, polls the health API until every
 * timer runs, and its Dispose puts that state back. ProgramTests share one RunningProgram through
 * IClassFixture, while ProgramShutdownTests build one per test because each of them stops the
 * host. Hub traffic is read back from the event log file that IotHubStandIn writes in the working
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Azure.Devices.Client;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.MessageQueuing;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Services;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.IO;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Web;
using Xunit;
using static ObriRa.DALNOLOR.Tests.Polling;

// The program works in the process-wide working folder, which other tests need as it is.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObriRa.DALNOLOR.Tests
{
    /// <summary>
    /// The web console with the agent, started in-process as Program.Main starts it, in a working
    /// folder of its own, on a fake SimServ with one chamber and the IoT hub stand-in; it is up once
    /// its timers are started. The agent reads appsettings.json beside the binaries (where
    /// Program.Main makes that the working folder), so it is written there and restored afterwards,
    /// like the rest of the process-wide state the program changes.
    /// </summary>
    public sealed class RunningProgram : IDisposable
    {
        /// <summary>
        /// The file is changed in place, so its shipped text is kept and written back in Dispose.
        /// </summary>
        private readonly string appSettings = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        private readonly string shipped;
        /// <summary>
        /// Captured before the constructor switches to Folder, so Dispose can switch back.
        /// </summary>
        private readonly string workingFolder = Directory.GetCurrentDirectory();
        /// <summary>
        /// Saved so Dispose can reset this static to the value it had before the program ran.
        /// </summary>
        private readonly int servedPort = Startup.ServedPort;
        private readonly FakeSimServ simServ = new FakeSimServ(request => FakeSimServ.Answer(request, new[] { ("CC-1", 28600) }));
        internal readonly string Folder = Directory.CreateTempSubdirectory("program").FullName;
        internal readonly IHost Host;
        internal readonly HttpClient Http = new HttpClient();

        public RunningProgram()
        {
            shipped = File.ReadAllText(appSettings);
            var settings = JObject.Parse(shipped);
            // Points the agent at the port the FakeSimServ was given.
            settings["SimServ"]["Port"] = simServ.Port;
            File.WriteAllText(appSettings, settings.ToString());
            File.Copy(Path.Combine(AppContext.BaseDirectory, "log4net.config"), Path.Combine(Folder, "log4net.config"));
            // Registers the gateway for the Development stage with hardware id hw1; the gateway
            // API test expects the resulting id simpati-gateway-SIM-1-hw1.
            File.WriteAllText(Path.Combine(Folder, "gatewaysettings.json"), "{\"HardwareId\":\"hw1\",\"GatewaySettingsPerStage\":{\"Development\":{\"RegisteredGateways\":[" +
                "{\"GatewayDeviceId\":\"simpati-gateway-SIM-1-hw1\",\"DeviceId\":\"gw-1\",\"HostName\":\"hub.local\",\"Token\":\"key-1\",\"TenantId\":\"tenant-1\"}]}}}");
            Directory.CreateDirectory(Path.Combine(Folder, "logs"));
            File.WriteAllText(Path.Combine(Folder, "logs", "agent_old.log"), "");
            // Twenty days old against a current agent_new.log, which the housekeeping test expects
            // to be the only one deleted.
            File.SetLastWriteTime(Path.Combine(Folder, "logs", "agent_old.log"), DateTime.Now.AddDays(-20));
            File.WriteAllText(Path.Combine(Folder, "logs", "agent_new.log"), "");
            // Has to happen before the host starts, since the program works in the current folder.
            Directory.SetCurrentDirectory(Folder);
            IotHubStandIn.Folder = "";

            // Port 0 makes the OS choose a free port; the listener is stopped again so the host
            // can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Http.BaseAddress = new Uri($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/");
            listener.Stop();
            Host = Program.CreateWebHostBuilder(new[] { Http.BaseAddress.ToString() }).Build();
            try
            {
                Host.StartAsync().Wait();
                // Until the agent has composed its parts the API may answer 500: that answer is polled past too. The
                // start-up's last step shows an info incident until all timers are started.
                WaitFor(() => Http.GetAsync("api/agenthealthstatus").Result.Content.ReadAsStringAsync().Result.Contains("{\"name\":\"Timers Enabled\",\"value\":true}")
                    && Http.GetAsync("api/agenthealthsummary").Result.Content.ReadAsStringAsync().Result.Contains("\"infoIncidentsByLatest\":[]"), 30);
            }
            catch
            {
                // A constructor that throws yields no object for anyone to dispose, so the shared
                // state is restored here before rethrowing.
                Dispose();
                throw;
            }
        }

        internal string Get(string path) => Http.GetStringAsync(path).Result;

        /// <summary>
        /// Returns the whole log as it is at this moment; callers poll it.
        /// </summary>
        internal string[] HubLines() => File.ReadAllLines(Path.Combine(Folder, IotHubStandIn.EventLogFileName));

        public void Dispose()
        {
            // The host stops before the fake server, so the agent shuts down while SimServ is
            // still answering.
            Host.StopAsync().Wait();
            Host.Dispose();
            simServ.Dispose();
            File.WriteAllText(appSettings, shipped);
            Directory.SetCurrentDirectory(workingFolder);
            Directory.Delete(Folder, true);
            // The other tests expect the program's static state as a new process has it.
            typeof(Startup).GetProperty(nameof(Startup.ServedPort)).SetValue(null, servedPort);
            // Sets every non-public static field of TimersService to null, so the next
            // RunningProgram starts with no timers left over.
            foreach (var timer in typeof(TimersService).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
            {
                timer.SetValue(null, null);
            }
        }
    }

    public class ProgramTests : IClassFixture<RunningProgram>
    {
        private readonly RunningProgram program;

        public ProgramTests(RunningProgram program)
        {
            this.program = program;
        }

        [Fact]
        public void StartupRegistersFirstThenReportsOnlineAndSendsMetadataAndProfiles()
        {
            int[] steps = null;
            // Takes the first hub line index of each step and polls until all four appear; steps
            // keeps the indexes from the last, successful poll.
            WaitFor(() => (steps = new[] { "chamber-token-request", "Chamber online", "device-meta-data", "chamber-profiles" }
                .Select(step => Array.FindIndex(program.HubLines(), line => line.Contains(step))).ToArray()).All(step => step >= 0));

            // The sends are asynchronous: only the registration comes surely before the others.
            Assert.All(steps.Skip(1), step => Assert.True(step > steps[0]));
        }

        [Fact]
        public void HomePageShowsTheFiveBlocks()
        {
            var html = program.Get("");

            Assert.All(new[] { "agenthealthsummary", "agenthealthstatus", "servicehealthstatus", "gateway", "chamber" }, id => Assert.Contains($"<pre id=\"{id}\">", html));
        }

        [Fact]
        public void ApisAnswerWithTheGatewayChamberAndHealth()
        {
            Assert.Contains("simpati-gateway-SIM-1-hw1", program.Get("api/gateway"));
            Assert.Contains("CC-1", program.Get("api/chamber"));
            Assert.Contains("Running Since", program.Get("api/agenthealthstatus"));
            Assert.Contains("errorIncidentsByLatest\":[]", program.Get("api/agenthealthsummary"));
            Assert.Contains("StartupService", program.Get("api/servicehealthstatus"));
        }

        [Fact]
        public void ErrorPageShowsItsRequestId()
        {
            Assert.Matches("Request ID: <code>[^<]+</code>", program.Get("Error"));
        }

        [Fact]
        public void ToolsPageDownloadsTheDiagnosticReportZip()
        {
            // The Tools form carries an antiforgery token that the POST must send back; the shared
            // HttpClient also keeps the cookie set by this GET.
            var token = Regex.Match(program.Get("Tools"), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            var response = program.Http.PostAsync("Tools?handler=CreateDocument", new FormUrlEncodedContent(new Dictionary<string, string> { ["__RequestVerificationToken"] = token })).Result;

            Assert.StartsWith("DiagnosticReport_", response.Content.Headers.ContentDisposition.FileName);
            using var zip = new ZipFile(new MemoryStream(response.Content.ReadAsByteArrayAsync().Result));
            // Log files are stored in the zip under their logs/ path.
            Assert.Contains("logs/agent_new.log", zip.Cast<ZipEntry>().Select(entry => entry.Name));
            using var health = new StreamReader(zip.GetInputStream(zip.GetEntry("HealthStatus.json")));
            Assert.Contains("Timers Enabled", health.ReadToEnd());
            using var chambers = new StreamReader(zip.GetInputStream(zip.GetEntry("Chambers.json")));
            Assert.Contains("CC-1", chambers.ReadToEnd());
        }

        [Fact]
        public void HousekeepingAtStartDeletesOnlyOldLogFiles()
        {
            Assert.False(File.Exists(Path.Combine(program.Folder, "logs", "agent_old.log")));
            Assert.True(File.Exists(Path.Combine(program.Folder, "logs", "agent_new.log")));
        }
    }

    public class ProgramShutdownTests
    {
        [Fact]
        public async Task StoppingTheHostStopsTheTimersAndReportsTheChamberOffline()
        {
            // Each test needs its own instance because it stops the host; Dispose then stops it a
            // second time.
            using var program = new RunningProgram();

            await program.Host.StopAsync();

            Assert.False(TimersService.TimersEnabled);
            Assert.Contains(program.HubLines(), line => line.Contains("\"deviceId\":\"CC-1\"") && line.Contains("Chamber offline"));
        }

        [Fact]
        public async Task ChamberOfflineUnsentWhileTheHubIsOfflineIsKeptInTheQueue()
        {
            using var program = new RunningProgram();
            // Writes the file named by IotHubStandIn.OfflineFileName; with it in place the test
            // expects sends to fail, so messages stay queued.
            File.WriteAllText(Path.Combine(program.Folder, IotHubStandIn.OfflineFileName), "");

            await program.Host.StopAsync();

            var logger = new Logger(new NullLoggingProvider());
            // Opens the persisted queue file directly after shutdown to see what was left unsent.
            using var queue = new MessageQueue(new MessageQueueSerializerBinaryImpl(new SerializedBinaryObjectFile(Path.Combine(program.Folder, "PriorityMessageQueue.bin"))),
                logger, new ActiveIncidents(new DateTimeProvider(), logger));
            Assert.Contains(queue, message => Encoding.UTF8.GetString(message.GetBytes()).Contains("Chamber offline"));
        }
    }
}
