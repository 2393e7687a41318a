/*
 * TCP client for a chamber simulation server that speaks line-delimited JSON. The constructor
 * tries to connect once and starts a background thread. Every second that thread reconnects when
 * disconnected, or checks whether the server has closed the socket. Each public call goes through
 * Request, which writes one line and reads one answer line under the I/O lock, so calls from
 * several threads are serialized. A failed or ended read closes the connection and moves the state
 * to Disconnected, which raises OnConnectionStateChanged. Answers are turned into results, or into
 * ProtocolException and InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Constants;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.Profiles;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents.Exceptions;
using ObriRa.DALNOLOR.WelranoPlatformAgent.States;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.IO;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices.SimServ
{
    /// <summary>
    /// TCP client of the SimServ chamber simulation server at AppSettings.SimServ. Each request is
    /// one JSON object on a line ({"cmd": ..., "chamber": n, "kind": "cv", "channel": n, "value": x});
    /// each answer is one line, {"ok": result} or {"error": "text"}. A background thread connects
    /// and reconnects; while there is no connection every call throws the SIMPATI_IS_DISCONNECTED
    /// AgentException.
    /// </summary>
    public class AgentToDevicesConnectorSimServImpl : IAgentToDevicesConnector
    {
        /// <summary>
        /// Log topic for every message written here.
        /// </summary>
        private const string Module = "Agent2Devices";
        /// <summary>
        /// Pause between reconnect attempts or close checks of the background thread.
        /// </summary>
        private const int ReconnectIntervalMs = 1000;
        /// <summary>
        /// Used for the connect wait, the socket send and receive timeouts, and the wait for the
        /// background thread in Dispose.
        /// </summary>
        private const int TimeoutMs = 10000;

        private readonly AppConfiguration appConfiguration;
        private readonly Logger logger;
        /// <summary>
        /// Guards client, reader and writer and keeps each request and its answer together, so one
        /// caller cannot read another caller's answer.
        /// </summary>
        private readonly object ioLock = new object();
        /// <summary>
        /// Guards the state and the handler list; handlers are invoked while it is held, so state
        /// changes reach them one at a time and in order.
        /// </summary>
        private readonly object stateLock = new object();
        /// <summary>
        /// Set by Dispose; the background loop ends as soon as it sees it.
        /// </summary>
        private readonly ManualResetEvent disposing = new ManualResetEvent(false);
        private readonly Thread connectThread;
        /// <summary>
        /// client, reader and writer are null whenever there is no connection; Request relies on a
        /// null writer to mean disconnected.
        /// </summary>
        private TcpClient client;
        private StreamReader reader;
        private StreamWriter writer;
        /// <summary>
        /// Volatile because the background loop reads it without taking stateLock.
        /// </summary>
        private volatile ConnectionState connectionState = ConnectionState.Disconnected;
        private EventHandler<ConnectionStateEventArgs> connectionStateChanged;
        /// <summary>
        /// Only TryConnect uses it; the constructor's attempt finishes before the thread starts, so
        /// the two never run it at the same time.
        /// </summary>
        private bool connectFailureLogged;

        public AgentToDevicesConnectorSimServImpl(AppConfiguration appConfiguration, Logger logger)
        {
            this.appConfiguration = appConfiguration;
            this.logger = logger;
            // The first attempt is made here, so that a reachable server is there for the first call.
            TryConnect();
            // A background thread does not keep the process alive if Dispose is never called.
            connectThread = new Thread(ConnectLoop) { IsBackground = true, Name = "SimServ connect" };
            connectThread.Start();
        }

        /// <summary>
        /// A handler added while connected is told so at once, since the connection may have come
        /// up before it subscribed.
        /// </summary>
        public event EventHandler<ConnectionStateEventArgs> OnConnectionStateChanged
        {
            add
            {
                lock (stateLock)
                {
                    connectionStateChanged += value;
                    if (connectionState == ConnectionState.Connected)
                    {
                        // Only the new handler is told; it runs under stateLock on the subscribing
                        // thread.
                        value?.Invoke(this, new ConnectionStateEventArgs(connectionState));
                    }
                }
            }
            remove
            {
                lock (stateLock)
                {
                    connectionStateChanged -= value;
                }
            }
        }

        private void SetConnectionState(ConnectionState state)
        {
            lock (stateLock)
            {
                // A repeated state raises nothing; for example, Dispose after the link was already
                // lost only closes things.
                if (connectionState == state)
                {
                    return;
                }
                connectionState = state;
                logger.Log(Module, LogLevel.Info, $"SimServ {state}");
                // Handlers run on whichever thread changed the state: the background thread, a
                // thread whose Request lost the connection, or the one calling Dispose.
                connectionStateChanged?.Invoke(this, new ConnectionStateEventArgs(state));
            }
        }

        private void ConnectLoop()
        {
            // WaitOne returns false after 1000 ms without a signal, so the body runs once a second
            // until Dispose sets the event.
            while (!disposing.WaitOne(ReconnectIntervalMs))
            {
                try
                {
                    if (connectionState != ConnectionState.Connected)
                    {
                        TryConnect();
                    }
                    else if (ConnectionClosedByServer())
                    {
                        SetConnectionState(ConnectionState.Disconnected);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are logged and the loop goes on, so one failing check does not
                    // stop reconnecting.
                    logger.Log(Module, e);
                }
            }
        }

        private void TryConnect()
        {
            var settings = appConfiguration.AppSettings?.SimServ;
            // With no host configured nothing is attempted, and the loop keeps returning here each
            // second while the state stays Disconnected.
            if (string.IsNullOrWhiteSpace(settings?.Host))
            {
                return;
            }
            // The 10 s timeouts also bound every later write and ReadLine; a read that times out
            // throws IOException, which Request treats as a lost connection.
            var newClient = new TcpClient { ReceiveTimeout = TimeoutMs, SendTimeout = TimeoutMs };
            try
            {
                // Wait returns false after 10 s without a connection; a refused connection makes
                // Wait throw an AggregateException, and GetBaseException gives the socket error
                // text for the log.
                if (!newClient.ConnectAsync(settings.Host, settings.Port).Wait(TimeoutMs))
                {
                    throw new TimeoutException();
                }
            }
            catch (Exception e)
            {
                newClient.Dispose();
                // Logged once until a connection succeeds, not on every retry.
                if (!connectFailureLogged)
                {
                    logger.Log(Module, LogLevel.Info, $"SimServ at {settings.Host}:{settings.Port} not reached: {e.GetBaseException().Message}");
                    connectFailureLogged = true;
                }
                return;
            }
            // Reset on success, so the first failure after a later loss is logged again.
            connectFailureLogged = false;
            lock (ioLock)
            {
                // The old connection is closed and the new one installed under ioLock, so a
                // request never sees a reader and writer from different sockets.
                CloseConnection();
                client = newClient;
                var stream = client.GetStream();
                reader = new StreamReader(stream, Encoding.UTF8);
                // UTF8Encoding(false) writes no byte-order mark before the first request;
                // AutoFlush sends each line at once, and NewLine is "\n" on every platform.
                writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            }
            SetConnectionState(ConnectionState.Connected);
        }

        /// <summary>
        /// Between requests the server sends nothing, so a readable socket with no data means the
        /// server closed it.
        /// </summary>
        private bool ConnectionClosedByServer()
        {
            lock (ioLock)
            {
                // Poll(0, SelectRead) is true when data is waiting or the peer has closed; with
                // zero bytes available that can only be a close. A null client also counts as
                // closed. Data the server sent between requests would make the check report the
                // link as alive.
                if (client != null && !(client.Client.Poll(0, SelectMode.SelectRead) && client.Available == 0))
                {
                    return false;
                }
                CloseConnection();
                return true;
            }
        }

        /// <summary>
        /// Callers hold ioLock; disposing the TcpClient closes the network stream that reader and
        /// writer wrap, so they are only dropped.
        /// </summary>
        private void CloseConnection()
        {
            client?.Dispose();
            client = null;
            reader = null;
            writer = null;
        }

        /// <summary>
        /// chamber is always sent, as 0 for installation-wide commands; kind and channel go
        /// together, and value only when given. For example, SetControlledValue(2, 3, 21.5) sends
        /// {"cmd":"setControlledValue","chamber":2,"kind":"cv","channel":3,"value":21.5}.
        /// </summary>
        private JToken Request(string cmd, int chamberIndex = 0, string kind = null, int channel = 0, double? value = null)
        {
            var request = new JObject { ["cmd"] = cmd, ["chamber"] = chamberIndex };
            if (kind != null)
            {
                request["kind"] = kind;
                request["channel"] = channel;
            }
            if (value.HasValue)
            {
                request["value"] = value.Value;
            }

            string line = null;
            Exception failure = null;
            var lost = false;
            // The write and the read share one lock hold, which pairs every answer line with its
            // request.
            lock (ioLock)
            {
                // With no writer the request is never sent; line stays null and the call fails
                // without a state change, since the state is already Disconnected.
                if (writer != null)
                {
                    try
                    {
                        writer.WriteLine(request.ToString(Formatting.None));
                        line = reader.ReadLine();
                    }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                    {
                        failure = e;
                    }
                    // A null line means the server ended the stream or the exchange failed; either
                    // way the connection cannot be trusted to stay paired, so it is closed.
                    if (line == null)
                    {
                        CloseConnection();
                        lost = true;
                    }
                }
            }
            // The state change and the throw happen after ioLock is released, so Disconnected
            // handlers never run while the I/O lock is held.
            if (line == null)
            {
                if (lost)
                {
                    SetConnectionState(ConnectionState.Disconnected);
                }
                // The same incident covers never connected and just lost; failure is null unless a
                // caught exception caused the loss.
                throw new AgentException(AgentIncidentCode.SIMPATI_IS_DISCONNECTED, "SimServ is not connected.", failure);
            }
            return ReadAnswer(cmd, line);
        }

        /// <summary>
        /// An error member wins over ok; an ok that is missing or JSON null is a protocol error. So
        /// even start and stop must get a non-null ok, for example {"ok":true}, and {"ok":null}
        /// throws ProtocolException.
        /// </summary>
        private static JToken ReadAnswer(string cmd, string line)
        {
            JObject answer;
            try
            {
                answer = JObject.Parse(line);
            }
            catch (JsonException)
            {
                // A line that is not a JSON object ends up here with the line quoted in the
                // message.
                throw new ProtocolException($"SimServ answered '{cmd}' with an unreadable line: {line}");
            }
            if (answer["error"] != null)
            {
                // A refusal is reported as InvalidOperationException with the server's error
                // value, and the connection stays open.
                throw new InvalidOperationException($"SimServ refused '{cmd}': {answer["error"]}");
            }
            var result = answer["ok"];
            if (result == null || result.Type == JTokenType.Null)
            {
                throw new ProtocolException($"SimServ answered '{cmd}' without a result: {line}");
            }
            return result;
        }

        /// <summary>
        /// Converts the ok token to T; a result of the wrong shape becomes ProtocolException
        /// instead of a serializer exception. No value can be passed through this overload.
        /// </summary>
        private T Request<T>(string cmd, int chamberIndex = 0, string kind = null, int channel = 0)
        {
            var result = Request(cmd, chamberIndex, kind, channel);
            try
            {
                return result.ToObject<T>();
            }
            catch (Exception e) when (e is JsonException || e is ArgumentException || e is InvalidCastException)
            {
                throw new ProtocolException($"SimServ answered '{cmd}' with an unexpected result: {result.ToString(Formatting.None)}");
            }
        }

        public InstallationInfo GetInstallationInfo() => Request<InstallationInfo>("installation");

        public ChamberInfo GetChamberInfo(int chamberIndex) => Request<ChamberInfo>("chamberInfo", chamberIndex);

        /// <summary>
        /// SimServ sends the Simpati mode and state bits and tells the connection apart; the
        /// connection becomes the CONNECTED state flag.
        /// </summary>
        public ChamberOperatingInfo GetChamberOperatingInfo(int chamberIndex)
        {
            // The server sends mode and state as plain integers plus a separate connected flag.
            // The integers are cast straight to the flag enums and CONNECTED is added to the state
            // when connected is true, which is the flag ChamberOperation requires before start and
            // stop.
            var result = Request<OperatingInfoAnswer>("operatingInfo", chamberIndex);
            return new ChamberOperatingInfo
            {
                OperatingMode = (ChamberOperationModes)result.OperatingMode,
                OperatingState = (ChamberOperationStates)result.OperatingState | (result.Connected ? ChamberOperationStates.CONNECTED : 0)
            };
        }

        public List<ChamberErrorInfo> GetActiveChamberErrors(int chamberIndex, int numErrors)
        {
            // numErrors only decides whether to ask; it is not sent, so the server decides how
            // many errors come back. Zero or less returns an empty list even while disconnected.
            return numErrors <= 0 ? new List<ChamberErrorInfo>() : Request<List<ChamberErrorInfo>>("errors", chamberIndex);
        }

        /// <summary>
        /// The kind codes select the channel type on the server, and profileIndex is sent as the
        /// channel.
        /// </summary>
        public ControlledValueProfile GetControlledValueProfile(int chamberIndex, int profileIndex) => Request<ControlledValueProfile>("profile", chamberIndex, "cv", profileIndex);
        public MeasuredValueProfile GetMeasuredValueProfile(int chamberIndex, int profileIndex) => Request<MeasuredValueProfile>("profile", chamberIndex, "mv", profileIndex);
        public SetValueProfile GetSetValueProfile(int chamberIndex, int profileIndex) => Request<SetValueProfile>("profile", chamberIndex, "sv", profileIndex);
        public DigitalInputChannelProfile GetDigitalInputProfile(int chamberIndex, int profileIndex) => Request<DigitalInputChannelProfile>("profile", chamberIndex, "di", profileIndex);
        public DigitalOutputChannelProfile GetDigitalOutputProfile(int chamberIndex, int profileIndex) => Request<DigitalOutputChannelProfile>("profile", chamberIndex, "do", profileIndex);
        public CounterProfile GetCounterProfile(int chamberIndex, int profileIndex) => Request<CounterProfile>("profile", chamberIndex, "ct", profileIndex);

        public MeasurementInfo GetControlledValueMeasurement(int chamberIndex, int profileIndex) => Request<MeasurementInfo>("measurement", chamberIndex, "cv", profileIndex);
        public MeasurementInfo GetMeasuredValueMeasurement(int chamberIndex, int profileIndex) => Request<MeasurementInfo>("measurement", chamberIndex, "mv", profileIndex);
        public MeasurementInfo GetSetValueMeasurement(int chamberIndex, int profileIndex) => Request<MeasurementInfo>("measurement", chamberIndex, "sv", profileIndex);
        public MeasurementInfo GetDigitalInputMeasurement(int chamberIndex, int profileIndex) => Request<MeasurementInfo>("measurement", chamberIndex, "di", profileIndex);
        public MeasurementInfo GetDigitalOutputMeasurement(int chamberIndex, int profileIndex) => Request<MeasurementInfo>("measurement", chamberIndex, "do", profileIndex);
        public MeasurementInfo GetCounterMeasurement(int chamberIndex, int profileIndex) => Request<MeasurementInfo>("measurement", chamberIndex, "ct", profileIndex);

        /// <summary>
        /// The result is read and dropped; only a refusal or a missing result makes the call throw.
        /// </summary>
        public void SetControlledValue(int chamberIndex, int profileIndex, double value) => Request("setControlledValue", chamberIndex, "cv", profileIndex, value);

        public void StartChamber(int chamberIndex) => Request("start", chamberIndex);

        public void StopChamber(int chamberIndex) => Request("stop", chamberIndex);

        /// <summary>
        /// Signals the loop, waits at most TimeoutMs for the thread, closes the socket under
        /// ioLock, then moves to Disconnected, which notifies handlers only if the link was up.
        /// </summary>
        public void Dispose()
        {
            disposing.Set();
            connectThread.Join(TimeoutMs);
            lock (ioLock)
            {
                CloseConnection();
            }
            SetConnectionState(ConnectionState.Disconnected);
        }

        /// <summary>
        /// Shape of the operatingInfo result; Json.NET matches the JSON member names to these
        /// properties without regard to case.
        /// </summary>
        private class OperatingInfoAnswer
        {
            public int OperatingMode { get; set; }
            public int OperatingState { get; set; }
            public bool Connected { get; set; }
        }
    }
}
