// Stand-in for the SimServ chamber simulation server: it simulates the chambers of a JSON data file
// (simserv-data.json beside the program, or the path given) and answers the agent's SimServ
// connector over TCP, one JSON request per line and one JSON answer per line.
// Usage: SimServ [port] [data file]   (default port 7010)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;
using ObriRa.DALNOLOR.Simpati.Lib.Globals;

namespace SimServ
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 7010;
            var dataFile = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "simserv-data.json"));
            var simulation = new Simulation(dataFile);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"SimServ stand-in listening on 127.0.0.1:{port}, data file {dataFile}");
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(1000);
                    try
                    {
                        simulation.Tick(1.0);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine($"Simulation step failed: {e.Message}");
                    }
                }
            }) { IsBackground = true }.Start();
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, simulation)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client, Simulation simulation)
        {
            using (client)
            using (var reader = new StreamReader(client.GetStream()))
            using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" })
            {
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        writer.WriteLine(simulation.Answer(line));
                    }
                }
                catch (IOException)
                {
                    // The client went away.
                }
            }
        }
    }

    /// <summary>
    /// The chambers of the data file and their simulated run. The file is read again whenever its
    /// write time changes: what the edit changed is taken from the file, while the simulated state
    /// (start/stop, actual values, counters, set points given by the agent) is kept for the rest.
    /// </summary>
    internal class Simulation
    {
        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = { new JsonStringEnumConverter() }
        };

        private readonly string dataFile;
        private readonly object dataLock = new object();
        private DateTime loadedWriteTime;
        private SimData data = new SimData();
        private SimData fileData = new SimData();

        public Simulation(string dataFile)
        {
            this.dataFile = dataFile;
            ReloadIfChanged();
        }

        public void Tick(double seconds)
        {
            ReloadIfChanged();
            lock (dataLock)
            {
                foreach (var chamber in data.Chambers.Where(c => c.Connected && c.Running))
                {
                    foreach (var channel in chamber.Controlled.Where(c => c.SetPoint.HasValue))
                    {
                        // Moves toward the set point by Rate per second without overshooting it.
                        var step = Math.Min(Math.Abs(channel.SetPoint.Value - channel.Value), channel.Rate * seconds);
                        channel.Value += Math.Sign(channel.SetPoint.Value - channel.Value) * step;
                    }
                    foreach (var counter in chamber.Counters)
                    {
                        counter.Value += counter.Rate * seconds;
                    }
                }
            }
        }

        private void ReloadIfChanged()
        {
            try
            {
                var writeTime = File.GetLastWriteTimeUtc(dataFile);
                if (writeTime == loadedWriteTime)
                {
                    return;
                }
                var text = File.ReadAllText(dataFile);
                var fresh = JsonSerializer.Deserialize<SimData>(text, Json);
                lock (dataLock)
                {
                    foreach (var chamber in fresh.Chambers)
                    {
                        var before = fileData.Chambers.FirstOrDefault(c => c.Index == chamber.Index);
                        var simulated = data.Chambers.FirstOrDefault(c => c.Index == chamber.Index);
                        if (before == null || simulated == null)
                        {
                            continue;
                        }
                        if (before.Running == chamber.Running && before.Mode == chamber.Mode)
                        {
                            chamber.Running = simulated.Running;
                            chamber.Mode = simulated.Mode;
                        }
                        CarryOver(before.Controlled, simulated.Controlled, chamber.Controlled);
                        CarryOver(before.Counters, simulated.Counters, chamber.Counters);
                    }
                    data = fresh;
                    fileData = JsonSerializer.Deserialize<SimData>(text, Json);
                }
                loadedWriteTime = writeTime;
                Console.WriteLine($"{DateTime.Now:T} data file loaded: {fresh.Chambers.Count} chamber(s)");
            }
            catch (Exception e)
            {
                Console.WriteLine($"{DateTime.Now:T} data file not loaded ({e.Message}); keeping the previous data");
            }
        }

        private static void CarryOver(List<Channel> before, List<Channel> simulated, List<Channel> fresh)
        {
            for (var i = 0; i < Math.Min(Math.Min(before.Count, simulated.Count), fresh.Count); i++)
            {
                if (before[i].Value == fresh[i].Value)
                {
                    fresh[i].Value = simulated[i].Value;
                }
                if (before[i].SetPoint == fresh[i].SetPoint)
                {
                    fresh[i].SetPoint = simulated[i].SetPoint;
                }
            }
        }

        /// <summary>
        /// Answers one request line: {"ok": result} or {"error": "text"}.
        /// </summary>
        public string Answer(string requestLine)
        {
            try
            {
                var request = JsonNode.Parse(requestLine).AsObject();
                lock (dataLock)
                {
                    return new JsonObject { ["ok"] = Execute(request) }.ToJsonString();
                }
            }
            catch (Exception e)
            {
                return new JsonObject { ["error"] = e.Message }.ToJsonString();
            }
        }

        private JsonNode Execute(JsonObject request)
        {
            var cmd = (string)request["cmd"];
            if (cmd == "installation")
            {
                var usage = new string(Enumerable.Range(1, data.Chambers.Count == 0 ? 0 : data.Chambers.Max(c => c.Index))
                    .Select(i => data.Chambers.Any(c => c.Index == i) ? '1' : '0').ToArray());
                return JsonSerializer.SerializeToNode(new
                {
                    data.Installation.SerialNumber,
                    data.Installation.NumLicences,
                    data.Installation.VersionNumber,
                    ChamberUsageBitmask = usage
                }, Json);
            }
            var chamber = data.Chambers.FirstOrDefault(c => c.Index == ((int?)request["chamber"] ?? 0))
                ?? throw new ArgumentException($"No chamber {request["chamber"]} for command '{cmd}'");
            switch (cmd)
            {
                case "chamberInfo":
                    return JsonSerializer.SerializeToNode(new
                    {
                        chamber.Index, chamber.Name, chamber.SerialNumber, chamber.ControllerType, chamber.ChamberType,
                        chamber.ArchivingRateInSeconds,
                        NumErrors = chamber.Errors.Count,
                        NumControllers = chamber.Controlled.Count,
                        NumAnalogInputs = chamber.Measured.Count,
                        NumAnalogOutputs = chamber.SetValues.Count,
                        NumDigitalInputs = chamber.DigitalInputs.Count,
                        NumDigitalOutputs = chamber.DigitalOutputs.Count,
                        NumCounters = chamber.Counters.Count
                    }, Json);
                case "operatingInfo":
                    return JsonSerializer.SerializeToNode(new
                    {
                        OperatingMode = (int)chamber.Mode,
                        OperatingState = (int)chamber.GetState(),
                        chamber.Connected
                    }, Json);
                case "profile":
                    var p = GetChannel(chamber, request);
                    return JsonSerializer.SerializeToNode(new
                    {
                        Index = (int)request["channel"], p.Name, p.Unit, p.Scale, p.Default, p.InputMin, p.InputMax, p.Incr, p.Decr
                    }, Json);
                case "measurement":
                    var m = GetChannel(chamber, request);
                    return JsonSerializer.SerializeToNode(new
                    {
                        ActualValue = Math.Round(m.Value, 3), m.SetPoint, m.WarnLimit, m.AlarmLimit
                    }, Json);
                case "errors":
                    return JsonSerializer.SerializeToNode(chamber.Errors.Select(e => new { e.Id, Class = (int)e.Class, e.Text }), Json);
                case "setControlledValue":
                    GetChannel(chamber, request).SetPoint = (double)request["value"];
                    return true;
                case "start":
                case "stop":
                    if (!chamber.Connected)
                    {
                        throw new InvalidOperationException($"Chamber {chamber.Index} is not connected");
                    }
                    if (cmd == "start")
                    {
                        chamber.Mode = OP_MODE.CHB_MODE_MANUAL;
                    }
                    chamber.Running = cmd == "start";
                    return true;
                default:
                    throw new ArgumentException($"Unknown command '{cmd}'");
            }
        }

        private static Channel GetChannel(ChamberData chamber, JsonObject request)
        {
            var kind = (string)request["kind"] ?? "cv";
            var channels = kind switch
            {
                "cv" => chamber.Controlled,
                "mv" => chamber.Measured,
                "sv" => chamber.SetValues,
                "di" => chamber.DigitalInputs,
                "do" => chamber.DigitalOutputs,
                "ct" => chamber.Counters,
                _ => throw new ArgumentException($"Unknown channel kind '{kind}'")
            };
            var number = (int)request["channel"];
            if (number < 1 || number > channels.Count)
            {
                throw new ArgumentException($"Chamber {chamber.Index} has no channel {kind} {number}");
            }
            return channels[number - 1];
        }
    }

    internal class SimData
    {
        public Installation Installation { get; set; } = new Installation();
        public List<ChamberData> Chambers { get; set; } = new List<ChamberData>();
    }

    internal class Installation
    {
        public string SerialNumber { get; set; }
        public int NumLicences { get; set; }
        public string VersionNumber { get; set; }
    }

    internal class ChamberData
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public int ControllerType { get; set; }
        public int ChamberType { get; set; }
        public int ArchivingRateInSeconds { get; set; } = 60;
        public bool Connected { get; set; } = true;
        public OP_MODE Mode { get; set; } = OP_MODE.CHB_MODE_MANUAL;
        public bool Running { get; set; }
        public List<Channel> Controlled { get; set; } = new List<Channel>();
        public List<Channel> Measured { get; set; } = new List<Channel>();
        public List<Channel> SetValues { get; set; } = new List<Channel>();
        public List<Channel> DigitalInputs { get; set; } = new List<Channel>();
        public List<Channel> DigitalOutputs { get; set; } = new List<Channel>();
        public List<Channel> Counters { get; set; } = new List<Channel>();
        public List<ErrorData> Errors { get; set; } = new List<ErrorData>();

        /// <summary>
        /// Off while disconnected; else on, running while started, with the error and warning
        /// bits of the active errors.
        /// </summary>
        public OP_STATE GetState()
        {
            if (!Connected)
            {
                return OP_STATE.CHB_STS_OFF;
            }
            var state = OP_STATE.CHB_STS_ON;
            if (Running)
            {
                state |= OP_STATE.CHB_STS_RUN;
            }
            if (Errors.Any(e => e.Class == MSG_TYPE.ALARM || e.Class == MSG_TYPE.ALARM_SIMPATI))
            {
                state |= OP_STATE.CHB_STS_ERROR;
            }
            if (Errors.Any(e => e.Class == MSG_TYPE.WARNING || e.Class == MSG_TYPE.WARNING_SIMPATI))
            {
                state |= OP_STATE.CHB_STS_WARN;
            }
            return state;
        }
    }

    internal class Channel
    {
        public string Name { get; set; }
        public string Unit { get; set; }
        /// <summary>The actual value (0/1 for a digital channel, the count for a counter).</summary>
        public double Value { get; set; }
        public double? SetPoint { get; set; }
        /// <summary>Change per second while the chamber runs (toward the set point, or a counter's count).</summary>
        public double Rate { get; set; } = 1.0;
        public Limit WarnLimit { get; set; }
        public Limit AlarmLimit { get; set; }
        public int? Scale { get; set; }
        public double? Default { get; set; }
        public double? InputMin { get; set; }
        public double? InputMax { get; set; }
        public double? Incr { get; set; }
        public double? Decr { get; set; }
    }

    internal class Limit
    {
        public double Min { get; set; }
        public double Max { get; set; }
    }

    internal class ErrorData
    {
        public int Id { get; set; }
        public MSG_TYPE Class { get; set; } = MSG_TYPE.ALARM;
        public string Text { get; set; }
    }
}
