/*
 * Sends chamber telemetry, errors and mode/state to the cloud through per-chamber clients taken
 * from the shared device client cache. Each Handle method first asks PrepareSendEvent whether the
 * chamber is registered, then serializes the payload, and SendDeviceEvent wraps it in a Message
 * whose properties the later steps read back. High-priority messages enter PriorityMessageQueue
 * before sending and leave it only on success; failures are turned into active incidents.
 * SendEventStatistics tracks sends in flight, failures and stability. ProcessUnsentEvents resends
 * the queue under a lock, either at startup or when CanProcessUnsentEvents allows it, and cloud
 * incidents are cleared when communication becomes stable.
 */
using Microsoft.Azure.Devices.Client;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.MessageQueuing;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.RegisteredDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents.Exceptions;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.ProcessHandler
{
    internal class SendEventHandler : ProcessHandlerBase, IDisposable
    {
        /// <summary>
        /// Holds high-priority messages from enqueue until a send of them succeeds; it is disposed
        /// together with this handler.
        /// </summary>
        internal MessageQueue PriorityMessageQueue { get; private set; }
        internal SendEventStatistics Statistics { get; private set; }

        /// <summary>
        /// Guards the single subscription to DeviceConnectionChanged, which is made at the end of
        /// the first ProcessUnsentEvents run.
        /// </summary>
        private bool connectionRestoredEventSubscribed = false;
        private readonly ActiveIncidents activeIncidents;
        private readonly AzureExceptionTranslator exceptionTranslator = new AzureExceptionTranslator();
        private readonly IDataSerializer dataSerializer;
        private bool disposedValue;

        public SendEventHandler(AzureDeviceClientCache deviceClientCache, MessageQueue priorityMessageQueue, SendEventStatistics statistics, IDataSerializer dataSerializer, ActiveIncidents activeIncidents, Logger logger) :
            base(deviceClientCache, logger)
        {
            this.PriorityMessageQueue = priorityMessageQueue;
            this.Statistics = statistics;
            // Lets the cloud-related incidents be cleared as soon as the statistics report that
            // communication has become stable.
            this.Statistics.CommunicationStableChanged += OnCommunicationStableChanged;
            this.dataSerializer = dataSerializer;
            this.activeIncidents = activeIncidents;
        }

        private AzureClientArgs PrepareSendEvent(Chamber chamber, string actionDescription)
        {
            AzureGatewayClientWrapper gatewayClient = deviceClientCache.GetOrCreateGateway(chamber.GatewayDeviceId);
            // The gateway client is created even when the chamber is unregistered. The data of an
            // unregistered chamber is logged and dropped, not queued, so it is never resent.
            if (!deviceClientCache.IsDeviceRegistered(chamber.DeviceId))
            {
                logger.Log("Agent2Cloud", LogLevel.Debug, "Sending " + actionDescription + " not possible. Chamber " + chamber.DeviceId + " not registered.");
                return null;
            }
            AzureChamberClientWrapper chamberClient = deviceClientCache.GetOrCreateChamber(chamber.GatewayDeviceId, chamber.DeviceId);
            return new AzureClientArgs() { GatewayClient = gatewayClient, ChamberClient = chamberClient };
        }

        internal void HandleSendTelemetryDataSet(Chamber chamber, TelemetryDataSet telemetryDataSet)
        {
            AzureClientArgs clientArgs = PrepareSendEvent(chamber, "telemetry");
            if (clientArgs == null)
            {
                return;
            }
            string messageString = dataSerializer.SerializeTelemetryData(clientArgs.GatewayClient.RegisteredDevice as RegisteredGateway, clientArgs.ChamberClient.RegisteredDevice as RegisteredChamber, chamber, telemetryDataSet);
            // Recording data sets map to RecordingTelemetry; every other data set type maps to
            // PeriodicTelemetry.
            DeviceMessageType messageType = telemetryDataSet.Type == TelemetryDataSetType.Recording? DeviceMessageType.RecordingTelemetry : DeviceMessageType.PeriodicTelemetry;
            SendDeviceEvent(chamber.GatewayDeviceId, chamber.DeviceId, messageString, messageType);
        }

        internal void HandleSendError(Chamber chamber, DataModel.Error error)
        {
            var clientArgs = PrepareSendEvent(chamber, "error");
            if (clientArgs == null)
            {
                return;
            }
            string messageString = dataSerializer.SerializeError(clientArgs.GatewayClient.RegisteredDevice as RegisteredGateway, clientArgs.ChamberClient.RegisteredDevice as RegisteredChamber, error);
            SendDeviceEvent(chamber.GatewayDeviceId, chamber.DeviceId, messageString, DeviceMessageType.ErrorEvent);
        }

        internal void HandleSendModeAndState(Chamber chamber, ModeAndState modeAndState)
        {
            var clientArgs = PrepareSendEvent(chamber, "mode/state");
            if (clientArgs == null)
            {
                return;
            }
            string messageString = dataSerializer.SerializeModeAndState(clientArgs.GatewayClient.RegisteredDevice as RegisteredGateway, clientArgs.ChamberClient.RegisteredDevice as RegisteredChamber, modeAndState);
            SendDeviceEvent(chamber.GatewayDeviceId, chamber.DeviceId, messageString, DeviceMessageType.StatusEvent);
        }

        private void SendDeviceEvent(string gatewayDeviceId, string deviceId, string messageString, DeviceMessageType messageType)
        {
            Message message = new Message(MessageUtils.MessageEncoding.GetBytes(messageString));
            long debugMessageId = GetNextDebugMessageId();
            // The properties travel with the message. gatewayDeviceId and deviceId let the send
            // and resend paths find the chamber client, and debugMsgId lets the statistics time a
            // round trip and lets log lines be matched.
            message.Properties.Add("level", "storage");
            message.Properties.Add("debugMsgId", debugMessageId.ToString());
            message.Properties.Add("gatewayDeviceId", gatewayDeviceId);
            message.Properties.Add("deviceId", deviceId);
            message.Properties.Add("type", DeviceMessageTypeUtils.GetDeviceMessagePropertyName(messageType));
            // Each send is also a chance to flush queued messages, but only when
            // CanProcessUnsentEvents allows it. It comes first, so the flush does not resend this
            // message while it is still in flight.
            ProcessUnsentEventsIfPossible(false);
            
            // High-priority messages are queued and kept until confirmed; low-priority messages
            // are sent once and only counted in the statistics.
            if(DeviceMessageTypeUtils.IsHighPriority(messageType))
            {
                SendHighPriorityEvent(message, false);
            }
            else
            {
                SendLowPriorityEvent(message);
            }
            // Logged right after the send starts, before its outcome is known.
            LogMessageSent(messageType, debugMessageId, messageString);
        }

        /// <summary>
        /// All four conditions must hold: failures since the last emptying, last emptying over 60
        /// seconds ago, last error over 60 seconds ago, and stable communication. For example, a
        /// failure 30 seconds ago keeps this false even while failed messages wait. Before the
        /// queue is first emptied, LastTimeQueueEmptied has its default value, so that condition
        /// passes.
        /// </summary>
        internal bool CanProcessUnsentEvents
        {
            get
            {
                bool queueHadErrors = Statistics.NumEventsFailedSinceEmptyQueue > 0;
                bool queueWasNotEmptiedRecently = (DateTime.Now - Statistics.LastTimeQueueEmptied).TotalSeconds > 60;
                bool noRecentErrors = (DateTime.Now - Statistics.LastTimeHadError).TotalSeconds > 60;
                bool cloudConnectionStable = Statistics.IsCommunicationStable;
                return queueHadErrors && queueWasNotEmptiedRecently && noRecentErrors && cloudConnectionStable;
            }
        }

        private void SendHighPriorityEvent(Message message, bool resending)
        {
            // Resent messages are already in the queue, so skipping the enqueue keeps them from
            // being added twice.
            if (!resending)
            {
                PriorityMessageQueue.Enqueue(message);
            }
            message.Properties.TryGetValue("gatewayDeviceId", out string gatewayDeviceId);
            message.Properties.TryGetValue("deviceId", out string deviceId);
            AzureChamberClientWrapper chamberClient = deviceClientCache.GetOrCreateChamber(gatewayDeviceId, deviceId);
            Statistics.OnSendStarted(message);
            LogHighPriorityEvent(resending ? "Resend" : "Send", message);
            // The message is passed as continuation state, so the callback can remove that exact
            // message from the queue.
            chamberClient.SendEventAsync(message)
                .ContinueWith(OnSendHighPriorityEventCompleted, message);
        }

        private void OnSendHighPriorityEventCompleted(Task task, object messageObj)
        {
            Message message = (Message)messageObj;
            // False for both faulted and cancelled tasks. Either way the message stays queued for
            // a later resend, and a cancelled task has no Exception, so it adds no incident.
            bool success = task.IsCompletedSuccessfully;
            Statistics.OnSendMessageCompleted(message, success);
            if (success)
            {
                PriorityMessageQueue.Remove(message);
                LogHighPriorityEvent("Success", message);
            }
            else
            {
                LogHighPriorityEvent("Failed", message);
                if (task.Exception != null)
                {
                    message.Properties.TryGetValue("deviceId", out string deviceId);
                    HandleSendEventException(task.Exception, deviceId);
                }
            }
        }

        private void HandleSendEventException(Exception ex, string deviceId)
        {
            if (ex is AggregateException aggregatedEx)
            {
                // Each inner exception becomes its own incident; returning true marks them all as
                // handled, so Handle does not rethrow.
                aggregatedEx.Handle((inner) => {
                    AddToActiveIncidents(inner, deviceId);
                    return true;
                });
            }
            else
            {
                AddToActiveIncidents(ex, deviceId);
            }
        }

        private void AddToActiveIncidents(Exception inner, string deviceId)
        {
            AgentException agentException = exceptionTranslator.TranslateToAgentException(inner, deviceId);
            activeIncidents.AddIncidentAndLog(agentException);
        }

        private void SendLowPriorityEvent(Message message)
        {
            message.Properties.TryGetValue("gatewayDeviceId", out string gatewayDeviceId);
            message.Properties.TryGetValue("deviceId", out string deviceId);
            AzureChamberClientWrapper chamberClient = deviceClientCache.GetOrCreateChamber(gatewayDeviceId, deviceId);
            Statistics.OnSendStarted(message);
            chamberClient.SendEventAsync(message)
                .ContinueWith(OnSendLowPriorityEventCompleted, message);
        }

        private void OnSendLowPriorityEventCompleted(Task task, object messageObj)
        {
            Message message = (Message)messageObj;
            bool success = task.IsCompletedSuccessfully;
            // A low-priority failure only counts against the statistics; the message is not kept
            // for a resend.
            Statistics.OnSendMessageCompleted(message, success);
        }

        private void OnCommunicationStableChanged(object sender, bool communicationStable)
        {
            // Only the change to stable clears these five incident codes; a change to unstable
            // leaves incidents in place.
            if(communicationStable)
            {
                activeIncidents.RemoveAll(AgentIncidentCode.ALLOWED_MESSAGES_EXCEEDED);
                activeIncidents.RemoveAll(AgentIncidentCode.ALLOWED_DEVICES_EXCEEDED);
                activeIncidents.RemoveAll(AgentIncidentCode.DEVICE_WAS_DISABLED);
                activeIncidents.RemoveAll(AgentIncidentCode.CLOUD_IS_DISCONNECTED);
                activeIncidents.RemoveAll(AgentIncidentCode.OTHER_CLOUD_COMMUNICATION_ERROR);
            }
        }

        internal void OnRegisteredDevicesChanged()
        {
            ProcessUnsentEventsIfPossible(false);
        }

        internal void OnDeviceConnectionChanged(object sender, DeviceConnectionChangedArgs args)
        {
            if (args.Connected)
            {
                ProcessUnsentEventsIfPossible(false);
            }
            else
            {
                // A lost connection is recorded as an incident; a restored one tries a flush,
                // which still has to pass CanProcessUnsentEvents.
                activeIncidents.AddIncidentAndLog(new CloudIsDisconnectedException());
            }
        }

        private object processUnsentEventsLock = new object();

        internal void ProcessUnsentEventsIfPossible(bool asStartupProcedure)
        {
            // At startup the CanProcessUnsentEvents checks are skipped and the resends are also
            // awaited.
            if (asStartupProcedure || CanProcessUnsentEvents)
            {
                ProcessUnsentEvents(asStartupProcedure);
            }
        }

        private void ProcessUnsentEvents(bool waitForConfirmation)
        {
            // Keeps two flushes from resending the same queue at once. Callers from normal sends
            // and connection events block while a flush runs, including its waits.
            lock (processUnsentEventsLock)
            {
                try
                {
                    var unsentMessages = PriorityMessageQueue.CurrentList;
                    if (unsentMessages.Count > 0)
                    {
                        logger.Log("PriorityMessageQueue", LogLevel.Debug, string.Format("Trying to empty the queue with {0} messages.", unsentMessages.Count));
                        foreach (var unsentMessage in unsentMessages)
                        {
                            try
                            {
                                // Holds the number of sends in flight to about 100 by blocking in
                                // 100 ms steps until earlier sends complete.
                                while (Statistics.NumEventsInTransition >= 100)
                                {
                                    Thread.Sleep(100);
                                }
                                // Each message has its own catch, so one failing resend does not
                                // stop the rest.
                                SendHighPriorityEvent(unsentMessage, true);
                            }
                            catch (Exception ex)
                            {
                                logger.Log("PriorityMessageQueue", ex);
                            }
                        }
                        // Waits at most 60 seconds for the in-flight count to reach zero.
                        // Low-priority sends are counted too, and the flush goes on whether or not
                        // everything was confirmed.
                        if (waitForConfirmation)
                        {
                            logger.Log("PriorityMessageQueue", LogLevel.Debug, $"Wait until sent messages become confirmed...");
                            int milliseconds = 60 * 1000;
                            Stopwatch stopwatch = Stopwatch.StartNew();
                            while (Statistics.NumEventsInTransition > 0 && stopwatch.ElapsedMilliseconds < milliseconds)
                            {
                                Thread.Sleep(100);
                            }
                            stopwatch.Stop();
                        }
                        // Reached once the resends have started, not once they have succeeded. It
                        // resets the failure count and the emptying time, so
                        // CanProcessUnsentEvents stays false for at least 60 seconds and until a
                        // new failure.
                        Statistics.OnQueueEmptied();
                        logger.Log("PriorityMessageQueue", LogLevel.Debug, "Finished emptying the message queue.");
                    }
                }
                catch (Exception ex)
                {
                    logger.Log("PriorityMessageQueue", ex);
                }

                // Because the subscription happens here, connection events trigger flushes only
                // after the first flush has run.
                if (!connectionRestoredEventSubscribed)
                {
                    connectionRestoredEventSubscribed = true;
                    deviceClientCache.DeviceConnectionChanged += OnDeviceConnectionChanged;
                }
            }
        }

        private void LogHighPriorityEvent(string action, Message message)
        {
            message.Properties.TryGetValue("debugMsgId", out string debugMsgId);
            message.Properties.TryGetValue("deviceId", out string deviceId);
            string messageInfo = $"Message {action}. MsgId: {debugMsgId}, DevId: {deviceId}, QueueSize: {PriorityMessageQueue.Count}, Rx2TxEvents: {Statistics.NumEventsInTransition}, Tx2RxTime: {Statistics.SendToReceiveTimeInMsecs}";
            logger.Log("PriorityMessageQueue", LogLevel.Debug, messageInfo);
        }

        private void LogMessageSent(DeviceMessageType messageType, long debugMessageId, string messageString)
        {
            // Only these types get a content log, cut to 200 characters; all other types log
            // nothing here.
            if (messageType == DeviceMessageType.Telemetry || messageType == DeviceMessageType.StatusEvent)
            {
                logger.LogTruncated("D2CEvents", LogLevel.Debug, $"MsgId: {debugMessageId}, Msg: {messageString}", 200);
            }
            else if (messageType == DeviceMessageType.RecordingTelemetry)
            {
                logger.LogTruncated("D2CRecordings", LogLevel.Debug, $"MsgId: {debugMessageId}, Msg: {messageString}", 200);
            }
        }

        private class AzureClientArgs
        {
            internal AzureGatewayClientWrapper GatewayClient { get; set; }
            internal AzureChamberClientWrapper ChamberClient { get; set; }
        }

        /// <summary>
        /// disposedValue makes repeated calls do nothing, and the queue is disposed only on the
        /// disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    PriorityMessageQueue?.Dispose();
                }
                disposedValue = true;
            }
        }
        
        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
