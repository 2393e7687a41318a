/*
 * Runs telemetry recording for one device on wall-clock slots aligned to its interval. It does not
 * use a periodic timer. It chains one-shot System.Threading timers instead. ScheduleNextTask
 * computes the next slot and arms a timer whose callback is RunTask. RunTask collects data through
 * TelemetryDataService and then arms the next timer, starting from the planned slot. The volatile
 * timer field holds the pending timer, which is disposed before each replacement and by Dispose.
 */
using System;
using System.Threading;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Services;
using static ObriRa.DALNOLOR.WelranoPlatformAgent.Services.TelemetryDataService;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Timers.Archiving
{
    internal class TelemetryColdDataTimer: IDisposable
    {
        private readonly string deviceId;
        private readonly int intervalSeconds;
        private volatile Timer timer;
        private readonly TelemetryDataService telemetryDataService;
        private readonly Logger logger;
        private readonly IDeviceController deviceController;

        public TelemetryColdDataTimer(TelemetryDataService telemetryDataService, Logger logger, string deviceId,
            int intervalSeconds, IDeviceController deviceController)
        {
            this.telemetryDataService = telemetryDataService;
            this.logger = logger;
            this.deviceId = deviceId;
            this.intervalSeconds = intervalSeconds;
            this.deviceController = deviceController;
        }

        public void Start()
        {
            this.ScheduleNextTask(DateTime.UtcNow);
        }

        /// <summary>
        /// Returns the first whole second after initialTime whose count of seconds since
        /// DateTime.MinValue is a multiple of intervalSeconds. For example, with interval 60, an
        /// initialTime that floors to 130 s gives 130 + 60 = 190 and 190 % 60 = 10, so the slot is
        /// 180 s. A time already on a boundary, such as 180 s, gives 240 s, so the result is always
        /// later than initialTime. The result has DateTimeKind.Unspecified.
        /// </summary>
        internal DateTime GetNextExecutionTime(DateTime initialTime, int intervalSeconds)
        {
            // Intervals below one second are rejected before the modulo. From Start the exception
            // reaches the caller; during rescheduling it is only logged.
            if (intervalSeconds < 1)
                throw new ArgumentOutOfRangeException(nameof(intervalSeconds), "must be a positive number!");
            
            long ticksPerSecond = TimeSpan.FromSeconds(1).Ticks;

            // determine the datetime, where the tasks is supposed to run
            long roundedSecondsPlusInterval = Convert.ToInt64(Math.Floor(TimeSpan.FromTicks(initialTime.Ticks).TotalSeconds))
                                              + intervalSeconds;
            long moduloSeconds = roundedSecondsPlusInterval % intervalSeconds;
            long executionTimestampInSeconds = roundedSecondsPlusInterval - moduloSeconds;
            DateTime executionTime = new DateTime(executionTimestampInSeconds * ticksPerSecond);

            // remove mseconds precision
            return executionTime.Subtract(new TimeSpan(0, 0, 0, 0, executionTime.Millisecond));
        }

        /// <summary>
        /// Runs one recording pass synchronously on the caller's thread, using the current time as
        /// the slot. RunTask then disposes the pending timer and rearms from that time.
        /// </summary>
        internal void FireImmediately()
        {
            var args = new TelemetryDataCollectionContext()
            {
                InvokedAt = DateTime.UtcNow,
                IntervalSeconds = this.intervalSeconds,
                TelemetryDataType = TelemetryDataSetType.Recording
            };

            this.RunTask(args);
        }

        public void RunTask(object args)
        {
            TelemetryDataCollectionContext context = args as TelemetryDataCollectionContext;

            Chamber chamber = null;

            try
            {
                LogElapsed(context);

                // If the chamber is null, or this call throws, nothing is collected and the
                // finally block schedules no next task, which ends the chain for this device.
                chamber = this.deviceController.GetChamber(new ChamberSerialNumber(this.deviceId));
                
                if (chamber != null)
                    this.telemetryDataService.Execute(new TelemetryDataServiceExecutionArgs(context, chamber));
            }
            catch (Exception exception)
            {
                this.logger.Log("Main", exception);
            }
            finally
            {
                // A failed Execute still reschedules, because the chamber was found.
                if(chamber != null)
                    this.TryScheduleNextTask(context);
            }
        }

        private void TryScheduleNextTask(TelemetryDataCollectionContext context)
        {
            try
            {
                // The old timer is disposed before the field is replaced, so at most one pending
                // timer is kept per device.
                this.DisposeLastTimer();
                this.ScheduleNextTask(context.InvokedAt);
            }
            catch (Exception exception)
            {
                this.logger.Log("Main", exception);
            }
        }

        private void LogElapsed(TelemetryDataCollectionContext context)
        {
            this.logger.Log("Timer", LogLevel.Debug,
                $"{context.InvokedAt}: {nameof(TelemetryColdDataTimer)} " +
                $"invoked for device {deviceId} " +
                $"with interval {context.IntervalSeconds} seconds.");
        }

        private void DisposeLastTimer()
        {
            if (timer != null)
            {
                this.timer.Dispose();
                this.timer = null;
            }
        }

        private void ScheduleNextTask(DateTime invokedAt)
        {
            DateTime nextExecutionTime = this.GetNextExecutionTime(invokedAt, this.intervalSeconds);
            // The slot is derived from the planned time, not from when the callback actually ran,
            // so delays do not accumulate from one run to the next.
            TimeSpan dueTime = nextExecutionTime - DateTime.UtcNow;

            // catch-up, in case the dueTime is negative (could happen)
            if (dueTime.Ticks < 0)
                dueTime = TimeSpan.Zero;

            // InvokedAt carries the planned slot for the next computation. A run planned for 180 s
            // that fires at 180.03 s schedules 240 s.
            var context = new TelemetryDataCollectionContext()
            {
                InvokedAt = nextExecutionTime,
                IntervalSeconds = this.intervalSeconds,
                TelemetryDataType = TelemetryDataSetType.Recording
            };
            
            // An infinite period makes this a one-shot timer; RunTask arms the next one.
            this.timer = new System.Threading.Timer(RunTask, context, dueTime, Timeout.InfiniteTimeSpan);
        }

        public void Dispose()
        {
            this.DisposeLastTimer();
        }
    }
}
