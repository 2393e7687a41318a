/*
 * Test helpers shared by the test classes: FakeSimServ, a line-based JSON server on loopback;
 * Polling.WaitFor, a retry loop with a time limit; and a logging provider that drops everything.
 * FakeSimServ runs one accept thread per listener and one serving thread per client; each line
 * received is parsed as a JObject, handed to the answer function, and the result is written back
 * as one line. Stop closes the listener and all tracked clients, which ends those threads by
 * exception, and Start can then bind the same port again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;
using Xunit;
using LogLevel = ObriRa.DALNOLOR.Simpati.Lib.Globals.Logging.LogLevel;

namespace ObriRa.DALNOLOR.Tests
{
    /// <summary>
    /// A TCP listener on 127.0.0.1 answering each request line with the given function; it can
    /// be stopped (closing its connections) and started again on the same port.
    /// </summary>
    internal class FakeSimServ : IDisposable
    {
        /// <summary>
        /// Called on the serving threads, possibly several at once.
        /// </summary>
        private readonly Func<JObject, string> answer;
        /// <summary>
        /// Locked on itself, since accept threads add to it while Stop disposes from the test
        /// thread.
        /// </summary>
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private TcpListener listener;

        /// <summary>
        /// Zero until the first Start, which makes TcpListener take a free port; later starts
        /// request the port recorded here.
        /// </summary>
        public int Port { get; private set; }

        public FakeSimServ(Func<JObject, string> answer)
        {
            this.answer = answer;
            Start();
        }

        /// <summary>
        /// Answers in the SimServ wire format for the given chambers (serial, controller type),
        /// each with one controlled value.
        /// </summary>
        internal static string Answer(JObject request, (string Serial, int ControllerType)[] chambers)
        {
            // Chamber indexes are 1-based, so chamber N is read from chambers[N - 1].
            var index = (int)request["chamber"];
            object result = (string)request["cmd"] switch
            {
                "installation" => new { serialNumber = "SIM-1", numLicences = 4, versionNumber = "4.6", chamberUsageBitmask = new string('1', chambers.Length) },
                "chamberInfo" => new { index, name = "Chamber", serialNumber = chambers[index - 1].Serial, controllerType = chambers[index - 1].ControllerType, archivingRateInSeconds = 60, numControllers = 1 },
                "operatingInfo" => new { operatingMode = 2, operatingState = 1, connected = true },
                "profile" => new { index = 1, name = "Temperature", unit = "°C" },
                "measurement" => new { actualValue = 21.5, setPoint = 25.0 },
                _ => null
            };
            // Every reply is wrapped in "ok", for example
            // {"ok":{"actualValue":21.5,"setPoint":25.0}}; an unknown command gives {"ok":null}.
            return JsonConvert.SerializeObject(new { ok = result });
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            // Lets a restart bind the same port again even while connections from the previous
            // listener may linger.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Captured so the accept thread only ever uses the listener it was started for, even
            // after a later Start replaces the field.
            var current = listener;
            // Background threads do not keep the test process alive.
            new Thread(() => Accept(current)) { IsBackground = true }.Start();
        }

        private void Accept(TcpListener current)
        {
            try
            {
                while (true)
                {
                    // Blocks until a client connects; once Stop stops this listener the call
                    // throws, which ends the loop.
                    var client = current.AcceptTcpClient();
                    lock (clients)
                    {
                        clients.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // Stopped.
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                var reader = new StreamReader(client.GetStream());
                var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // One reply line per request line; AutoFlush sends each reply at once. A line
                    // that is not JSON makes JObject.Parse throw, which ends this connection.
                    writer.WriteLine(answer(JObject.Parse(line)));
                }
            }
            catch (Exception)
            {
                // Closed by Stop.
            }
        }

        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                // Disposing the clients makes their blocked ReadLine calls fail, ending the
                // serving threads; Clear lets a later Start track a fresh set.
                clients.ForEach(client => client.Dispose());
                clients.Clear();
            }
        }

        public void Dispose() => Stop();
    }

    internal static class Polling
    {
        /// <summary>
        /// Checks the condition every 50 ms and fails the test through Assert once the limit, 20
        /// seconds by default, has passed.
        /// </summary>
        internal static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var watch = Stopwatch.StartNew();
            while (!Try(condition))
            {
                // The time is checked only after a false result, so a condition that holds at once
                // never sleeps.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(seconds), "Timed out");
                Thread.Sleep(50);
            }
        }

        private static bool Try(Func<bool> condition)
        {
            try
            {
                return condition();
            }
            catch (InvalidOperationException)
            {
                // A collection changed by the agent's threads while it was read.
                return false;
            }
        }
    }

    /// <summary>
    /// A logging provider that drops every entry.
    /// </summary>
    internal class NullLoggingProvider : ILoggingProvider
    {
        public void Log(string module, LogLevel logLevel, string message, object context = null) { }
        public void LogTruncated(string module, LogLevel logLevel, string message, int maxChars) { }
    }
}
