/*
 * Base for periodic agent timers that run a list of services on a System.Timers timer. Subclasses
 * supply the interval and the services, and they may override how the execution arguments are
 * built. By default the arguments wrap the controller's current chambers. On each elapse the base
 * logs at debug level, builds the arguments once and passes the same object to every service in
 * list order.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Services;
using static ObriRa.DALNOLOR.WelranoPlatformAgent.Services.DeviceService;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;
using Timer = System.Timers.Timer;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Timers
{
    internal abstract class PlatformAgentTimerBase: IControllableTimer
    {
        protected readonly Timer timer = new Timer();
        protected readonly IDeviceController deviceController;
        protected readonly ServiceContainer serviceContainer;
        protected readonly Logger logger;

        public PlatformAgentTimerBase(ServiceContainer serviceContainer, Logger logger, IDeviceController deviceController)
        {
            this.serviceContainer = serviceContainer;
            this.logger = logger;
            this.deviceController = deviceController;
        }

        public virtual void Start()
        {
            // The interval is read once, at Start, so later changes to its source do not alter the
            // period. System.Timers.Timer rejects an interval of zero or less.
            this.timer.Interval = GetInterval().TotalMilliseconds;
            this.timer.Elapsed += this.OnTimerElapsed;
            this.timer.Start();
        }

        public virtual void Stop()
        {
            this.timer.Stop();
            this.timer.Dispose();
        }

        public void FireOnce()
        {
            OnTimerElapsed(this, new EventArgs() as ElapsedEventArgs);
        }

        public bool Enabled => this.timer?.Enabled ?? false;
        private bool EnableLogElapsed => true;
        protected abstract List<Service> GetServices();
        protected abstract TimeSpan GetInterval();

        protected virtual void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            this.LogElapsed();

            var args = this.GetServiceExecutionArgs();
            var services = GetServices();

            foreach (var service in services)
            {
                // A failing service is logged and does not stop the services after it.
                this.TryExecuteService(args, service);
            }
        }

        protected void TryExecuteService(Service.ServiceExecutionArgs args, Service service)
        {
            try
            {
                service.Execute(args);
            }
            catch (Exception exception)
            {
                this.logger.Log("Main", exception);
            }
        }

        protected void LogElapsed()
        {
            if (EnableLogElapsed)
            {
                this.logger.Log("Timer", LogLevel.Debug,
                    $"{DateTime.UtcNow}: {GetType().Name} elapsed.");
            }
        }

        protected virtual Service.ServiceExecutionArgs GetServiceExecutionArgs()
        {
            // Chambers are fetched on every elapse, so each run sees the current device list.
            return new DeviceServiceExecutionArgs(this.deviceController.GetChambers());
        }
    }
}
