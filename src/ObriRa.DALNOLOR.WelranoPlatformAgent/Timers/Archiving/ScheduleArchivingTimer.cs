/*
 * Keeps a per-device archiving schedule in step with the controller's chamber list. A
 * System.Timers timer ticks every five seconds, and each tick hands every chamber's device id and
 * archiving rate to a TelemetryTimerPool, which this class creates and owns. Start runs one tick
 * synchronously, then resets the pool and starts the timer. Stop disposes the timer before
 * shutting the pool down.
 */
using System;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Services;
using static ObriRa.DALNOLOR.WelranoPlatformAgent.Services.TelemetryDataService;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;
using Timer = System.Timers.Timer;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Timers.Archiving
{
    internal class ScheduleArchivingTimer: IControllableTimer
    {
        /// <summary>
        /// Milliseconds between passes that resync the chamber list with the pool.
        /// </summary>
        private const int TimerInterval = 5000;
        
        private readonly TelemetryTimerPool telemetryTimerPool;
        private readonly Logger logger;
        private readonly IDeviceController deviceController;
        private Timer timer = new Timer();

        public ScheduleArchivingTimer(TelemetryDataService telemetryDataService, Logger logger, IDeviceController deviceController)
        {
            this.logger = logger;
            this.telemetryTimerPool = new TelemetryTimerPool(telemetryDataService, deviceController, logger);
            this.deviceController = deviceController;
            this.timer.Interval = TimerInterval;
            this.timer.Elapsed += this.OnTimerElapsed;
        }
        
        public void Start()
        {
            // Runs the first pass on the caller's thread, so chambers reach the pool without a
            // five-second wait.
            this.OnTimerElapsed(this, null);
            this.telemetryTimerPool.Reset();
            this.timer.Start();
        }

        public void Stop()
        {
            this.timer.Dispose();
            this.telemetryTimerPool.Shutdown();
        }

        public void FireOnce()
        {
            this.OnTimerElapsed(this, new EventArgs() as System.Timers.ElapsedEventArgs);
        }

        public bool Enabled => this.timer?.Enabled ?? false;

        private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Any exception from fetching chambers or scheduling one of them is logged and ends
            // this pass. The chambers not yet handed over wait for the next tick.
            try
            {
                var chambers = deviceController.GetChambers();

                foreach (var chamber in chambers)
                {
                    this.telemetryTimerPool.ScheduleForDevice(chamber.DeviceId,
                        chamber.ArchivingRateInSeconds);
                }
            }
            catch (Exception exception)
            {
                this.logger.Log("Main", exception);
            }
        }
    }
}
