/*
 * Starts, stops or fires once the agent's periodic timers, chosen by a TimerNames value and a
 * TimerOptions action passed in TimersServiceExecutionArgs. OnExecute checks the argument type and
 * sends the request to one of three methods. Each method handles the device-list, events, cold/hot
 * telemetry and benchmark timers one group at a time. The "all" name covers every group except
 * benchmark, which is only touched when named on its own. The cold group acts on both the
 * archiving timer and the hot telemetry timer together. TimersEnabled reports whether any
 * non-benchmark timer is enabled.
 */
using System;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Timers;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Timers.Archiving;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.IO;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    /// <summary>
    /// Timer instances are static, so every TimersService instance starts, stops and fires the same
    /// five timers.
    /// </summary>
    class TimersService : Service
    {
        /// <summary>
        /// Holds which timer group to target and what action to take; OnExecute receives it typed
        /// as ServiceExecutionArgs.
        /// </summary>
        internal class TimersServiceExecutionArgs : ServiceExecutionArgs
        {
            public TimerNames TimerName { get; set; }
            public TimerOptions TimerOption { get; set; }

            public TimersServiceExecutionArgs(TimerNames timerName, TimerOptions timerOption)
            {
                TimerName = timerName;
                TimerOption = timerOption;
            }
        }

        private readonly AppConfiguration appConfiguration;

        /// <summary>
        /// Every dependency except appConfiguration goes to the base Service, and the timers are
        /// built from those inherited members.
        /// </summary>
        public TimersService(
            ServiceContainer serviceContainer,
            Utils.Logging.Logger logger,
            Incidents.ActiveIncidents activeIncidents,
            Connectors.AgentToDevices.IDeviceController deviceController,
            Connectors.AgentToCloud.IAgentToCloudConnector cloudConnector,
            AppConfiguration appConfiguration
        ) : base(serviceContainer, logger, activeIncidents, deviceController, cloudConnector)
        {
            this.appConfiguration = appConfiguration;
        }

        private static IControllableTimer syncChamberListTimer;
        private static IControllableTimer eventsTimer;
        private static IControllableTimer coldDataTimer;
        private static IControllableTimer hotDataTimer;
        private static IControllableTimer benchmarkTimer;

        protected override void OnExecute(ServiceExecutionArgs args)
        {
            // Any other argument type is rejected with ArgumentException. An option other than
            // stop, start or once matches no branch and does nothing.
            if (!(args is TimersServiceExecutionArgs serviceArgs))
            {
                throw new ArgumentException($"Parameter must be of type {typeof(TimersServiceExecutionArgs)}", nameof(args));
            }

            if (serviceArgs.TimerOption == TimerOptions.stop)
            {
                StopTimers(serviceArgs.TimerName);
            }
            else if (serviceArgs.TimerOption == TimerOptions.start)
            {
                StartTimers(serviceArgs.TimerName);
            }
            else if (serviceArgs.TimerOption == TimerOptions.once)
            {
                FireTimersOnce(serviceArgs.TimerName);
            }
        }

        private void StopTimers(TimerNames timerName)
        {
            // The null-conditional calls make stopping a timer that was never created a no-op.
            if (timerName == TimerNames.all || timerName == TimerNames.devices)
            {
                syncChamberListTimer?.Stop();
            }

            if (timerName == TimerNames.all || timerName == TimerNames.events)
            {
                eventsTimer?.Stop();
            }

            if (timerName == TimerNames.all || timerName == TimerNames.cold)
            {
                coldDataTimer?.Stop();
                hotDataTimer?.Stop();
            }

            // Benchmark is not part of "all", so stopping all leaves a running benchmark timer as
            // it is.
            if (timerName == TimerNames.benchmark)
            {
                benchmarkTimer?.Stop();
            }
        }

        /// <summary>
        /// Each start stops the previous instance before it builds a new timer, so calling start
        /// twice leaves only one timer running.
        /// </summary>
        private void StartTimers(TimerNames timerName)
        {
            if (timerName == TimerNames.all || timerName == TimerNames.devices)
            {
                syncChamberListTimer?.Stop();
                syncChamberListTimer = new SynchronizeChamberListTimer(serviceContainer, logger, deviceController);
                syncChamberListTimer.Start();
            }

            if (timerName == TimerNames.all || timerName == TimerNames.events)
            {
                eventsTimer?.Stop();
                eventsTimer = new EventsTimer(serviceContainer, logger, deviceController);
                eventsTimer.Start();
            }

            if (timerName == TimerNames.all || timerName == TimerNames.cold)
            {
                coldDataTimer?.Stop();
                // The archiving timer gets only the telemetry data service from the container,
                // while the hot timer also takes the app configuration.
                coldDataTimer = new ScheduleArchivingTimer(serviceContainer.TelemetryDataService, logger, deviceController);
                coldDataTimer.Start();
                hotDataTimer?.Stop();
                hotDataTimer = new TelemetryHotDataTimer(appConfiguration, serviceContainer, logger, deviceController);
                hotDataTimer.Start();
            }

            if (timerName == TimerNames.benchmark)
            {
                benchmarkTimer?.Stop();
                benchmarkTimer = new BenchmarkTimer(serviceContainer, logger, deviceController);
                benchmarkTimer.Start();
            }
        }


        /// <summary>
        /// Creates a timer only when none exists, and does not call Start on it, before firing it
        /// once. The new instance stays in the static field, so a later start stops and replaces it
        /// and a later stop reaches it.
        /// </summary>
        private void FireTimersOnce(TimerNames timerName)
        {
            if (timerName == TimerNames.all || timerName == TimerNames.devices)
            {
                if (syncChamberListTimer == null)
                {
                    syncChamberListTimer = new SynchronizeChamberListTimer(serviceContainer, logger, deviceController);
                }

                syncChamberListTimer.FireOnce();
            }

            if (timerName == TimerNames.all || timerName == TimerNames.events)
            {
                if (eventsTimer == null)
                {
                    eventsTimer = new EventsTimer(serviceContainer, logger, deviceController);
                }

                eventsTimer.FireOnce();
            }

            if (timerName == TimerNames.all || timerName == TimerNames.cold)
            {
                if (coldDataTimer == null)
                {
                    coldDataTimer = new ScheduleArchivingTimer(serviceContainer.TelemetryDataService, logger, deviceController);
                }

                coldDataTimer.FireOnce();
                (hotDataTimer ??= new TelemetryHotDataTimer(appConfiguration, serviceContainer, logger, deviceController)).FireOnce();
            }

            if (timerName == TimerNames.benchmark)
            {
                if (benchmarkTimer == null)
                {
                    benchmarkTimer = new BenchmarkTimer(serviceContainer, logger, deviceController);
                }

                benchmarkTimer.FireOnce();
            }
        }

        /// <summary>
        /// Leaves out benchmarkTimer, so a running benchmark timer alone gives false. A timer that
        /// was never created counts as not enabled.
        /// </summary>
        public static bool TimersEnabled => (syncChamberListTimer?.Enabled ?? false) || (eventsTimer?.Enabled ?? false) || (coldDataTimer?.Enabled ?? false) || (hotDataTimer?.Enabled ?? false);
    }
}
