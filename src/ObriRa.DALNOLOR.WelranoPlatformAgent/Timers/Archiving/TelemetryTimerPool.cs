/*
 * Keeps one TelemetryColdDataTimer per device id, with its interval stored in a second concurrent
 * dictionary under the same key. Scheduling a device starts a timer the first time. It does
 * nothing while the interval stays the same and replaces the timer when the interval changes.
 * Reset and Shutdown dispose every timer and empty both dictionaries.
 */
using System.Collections.Concurrent;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Services;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Timers.Archiving
{
    internal class TelemetryTimerPool
    {
        #region Fields

        private readonly TelemetryDataService telemetryDataService;
        private readonly IDeviceController deviceController;
        private readonly Logger logger;
        /// <summary>
        /// The timers and intervals dictionaries must stay in step. AddTimer writes both, and Reset
        /// clears both.
        /// </summary>
        private ConcurrentDictionary<string, TelemetryColdDataTimer> timers = new ConcurrentDictionary<string, TelemetryColdDataTimer>();
        private ConcurrentDictionary<string, int> intervals = new ConcurrentDictionary<string, int>();

        #endregion

        #region Constructor

        public TelemetryTimerPool(TelemetryDataService telemetryDataService, IDeviceController deviceController, Logger logger)
        {
            this.telemetryDataService = telemetryDataService;
            this.deviceController = deviceController;
            this.logger = logger;
        }

        #endregion

        #region Public Methods

        internal void Reset()
        {
            foreach (TelemetryColdDataTimer timer in timers.Values)
                timer.Dispose();
            // The dictionaries are cleared only after every timer has been disposed, so no live
            // timer is left without an entry.
            timers.Clear();
            intervals.Clear();
        }

        internal void Shutdown()
        {
            Reset();
        }

        internal void ScheduleForDevice(string deviceId, int intervalSeconds)
        {
            int oldInterval;            
            // Example: scheduling device "A" at 60 starts a timer, and scheduling it at 60 again
            // does nothing. Scheduling it at 30 then fires the old timer once, disposes it and
            // starts a new 30-second timer.
            if(intervals.TryGetValue(deviceId, out oldInterval))
            {
                if (oldInterval != intervalSeconds)
                {                    
                    timers[deviceId].FireImmediately();
                    timers[deviceId].Dispose();
                    AddTimer(deviceId, intervalSeconds);
                }
            }
            else
                AddTimer(deviceId, intervalSeconds);
        }

        #endregion

        #region Private Methods

        private void AddTimer(string deviceId, int intervalSeconds)
        {
            // Replaces any existing entry for the device. The timer is started only after both
            // dictionaries hold the new values.
            this.timers[deviceId] = new TelemetryColdDataTimer(this.telemetryDataService, this.logger, deviceId, intervalSeconds,this.deviceController);
            this.intervals[deviceId] = intervalSeconds;
            this.timers[deviceId].Start();
        }

        #endregion
    }
}
