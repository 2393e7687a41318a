/*
 * Counts event sends in flight and their outcomes, times the round trip of one send at a time, and
 * decides from the results whether cloud communication is stable. SendEventHandler calls
 * OnSendStarted before each send and OnSendMessageCompleted after it, and the timing links the two
 * calls through the message's debugMsgId property. OnQueueEmptied resets the failure counter after
 * a queue flush. Stability is recomputed on each completion, and CommunicationStableChanged is
 * raised only when its value changes.
 */
using System;
using System.Diagnostics;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Health;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.ProcessHandler
{
    class SendEventStatistics : IHealthStatusProvider
    {
        /// <summary>
        /// Goes up on each send start and down on each completion, so it stays correct only while
        /// every start has exactly one completion.
        /// </summary>
        internal int NumEventsInTransition { get; private set; }
        internal long SendToReceiveTimeInMsecs { get; private set; }
        internal virtual int NumEventsFailedSinceEmptyQueue { get; private set; }
        internal virtual DateTime LastTimeQueueEmptied { get; private set; }
        /// <summary>
        /// MinValue stands for "no error yet", so the time since the last error counts as very
        /// long.
        /// </summary>
        internal virtual DateTime LastTimeHadError { get; private set; } = DateTime.MinValue;
        internal int NumSuccessfulConsecutiveMessages { get; private set; }

        /// <summary>
        /// Only one message is timed at a time; this holds the debugMsgId of the message being
        /// timed.
        /// </summary>
        private string measuredMessageId;
        private Stopwatch stopwatch = new Stopwatch();
        private object statisticsCounterLock = new object();

        private readonly IDateTimeProvider dateTimeProvider;

        /// <summary>
        /// Builds a new indicator from the current values on each read.
        /// </summary>
        public HealthStatusIndicator StatusIndicator => new HealthStatusIndicator("Events in Transition / Send to Receive Time", $"{NumEventsInTransition} events / {SendToReceiveTimeInMsecs} msec");

        public SendEventStatistics(IDateTimeProvider dateTimeProvider)
        {
            this.dateTimeProvider = dateTimeProvider;
        }
        
        internal event EventHandler<bool> CommunicationStableChanged;
        internal virtual bool IsCommunicationStable { get; private set; } = false;

        /// <summary>
        /// Stable means 10 or more successes in a row, or at least 1 success with the last error
        /// more than 10 minutes ago. For example, after an error 11 minutes ago a single success is
        /// enough; after an error 5 minutes ago it takes ten.
        /// </summary>
        private void UpdateCommunicationStable()
        {
            bool wasCommunicationStable = IsCommunicationStable;
            if(NumSuccessfulConsecutiveMessages >= 10)
            {
                IsCommunicationStable = true;
            }
            else if(NumSuccessfulConsecutiveMessages >=1 && dateTimeProvider.Now - LastTimeHadError > new TimeSpan(0, 10, 0))
            {
                IsCommunicationStable = true;
            }
            else
            {
                IsCommunicationStable = false;
            }
            if(wasCommunicationStable!=IsCommunicationStable)
            {
                // Raised while the caller still holds statisticsCounterLock, so handlers run
                // inside that lock.
                CommunicationStableChanged?.Invoke(this, IsCommunicationStable);
            }
        }

        internal void OnSendStarted(Microsoft.Azure.Devices.Client.Message message)
        {
            lock (statisticsCounterLock)
            {
                NumEventsInTransition++;
                StartMeasuringSendToReceive(message);
            }
        }

        /// <summary>
        /// Any failure resets the consecutive-success count to 0, and with it the stable state,
        /// unless the last error was long ago. The counters, the error fields, the measurement and
        /// the stability update are all done under one lock.
        /// </summary>
        internal void OnSendMessageCompleted(Microsoft.Azure.Devices.Client.Message message, bool success)
        {
            lock (statisticsCounterLock)
            {
                NumEventsInTransition--;
                if(success)
                {
                    NumSuccessfulConsecutiveMessages++;
                }
                else
                {
                    NumSuccessfulConsecutiveMessages = 0;
                }
            
                // Runs on failure as well, so a failed send can also set the measured time.
                StopMeasuringSendToReceive(message);
            
                if (!success)
                {
                    NumEventsFailedSinceEmptyQueue++;
                    LastTimeHadError = dateTimeProvider.Now;
                }

                UpdateCommunicationStable();
            }
        }

        /// <summary>
        /// Runs without statisticsCounterLock, unlike the send counters.
        /// </summary>
        internal void OnQueueEmptied()
        {
            LastTimeQueueEmptied = dateTimeProvider.Now;
            NumEventsFailedSinceEmptyQueue = 0;
        }

        private void StartMeasuringSendToReceive(Microsoft.Azure.Devices.Client.Message message)
        {
            // A running measurement is not replaced; sends started in the meantime are not timed,
            // and neither are messages without a debugMsgId.
            if (stopwatch.IsRunning)
            {
                return;
            }
            if (message.Properties.TryGetValue("debugMsgId", out string debugMsgId))
            {
                measuredMessageId = debugMsgId;
                stopwatch.Restart();
            }
        }

        private void StopMeasuringSendToReceive(Microsoft.Azure.Devices.Client.Message message)
        {
            if (message.Properties.TryGetValue("debugMsgId", out string debugMsgId))
            {
                if (debugMsgId.Equals(measuredMessageId))
                {
                    stopwatch.Stop();
                    // Keeps this value until the next timed message completes.
                    SendToReceiveTimeInMsecs = stopwatch.ElapsedMilliseconds;
                }
            }
        }
    }
}
