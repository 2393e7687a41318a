/*
 * Handles an application quit by tearing the agent down in a fixed order. It first detaches the
 * register service's device-change listener. It then stops all timers when timers are enabled, and
 * reports every device the controller returns as disconnected through the disconnect service. Only
 * after that does it dispose the device controller and cloud connector; the execution args are
 * ignored.
 */
using System.Collections.Generic;
using System.Threading;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    internal class ShutdownService : Service
    {
        public ShutdownService(
            ServiceContainer serviceContainer,
            Logger logger,
            ActiveIncidents activeIncidents,
            IDeviceController deviceController,
            IAgentToCloudConnector cloudConnector)
            : base(serviceContainer, logger, activeIncidents, deviceController, cloudConnector)
        {
        }

        protected override void OnExecute(ServiceExecutionArgs args)
        {
            LogCommand("Application quit requested.");
            // Runs before anything else, so the register service has no listener to notify while
            // devices are being disconnected.
            DisableDeviceChangesListeners();
            // Timers are stopped first. The devices are reported offline while the device and
            // cloud connections are still open, and only then are those disposed.
            StopTimerServices();
            DisconnectDevicesFromCloud();
            DisposeResources();
        }

        private void DisableDeviceChangesListeners()
        {
            serviceContainer.RegisterService.DeviceChangesListener = null;
        }

        private void DisposeResources()
        {
            deviceController?.Dispose();
            cloudConnector?.Dispose();
        }

        /// <summary>
        /// Must run before DisposeResources, because it asks the device controller for its devices
        /// and the disconnect service still needs the connections.
        /// </summary>
        private void DisconnectDevicesFromCloud()
        {
            List<Device> devices = deviceController.GetAllDevices();
            serviceContainer.DisconnectService.Execute(new DeviceService.DeviceServiceExecutionArgs(devices));
        }

        private void StopTimerServices()
        {
            // TimersEnabled is read statically; when it is false, the stop request and the
            // one-second wait are both skipped.
            if (TimersService.TimersEnabled)
            {
                logger.Log("Main", LogLevel.Debug, $"Stopping timer services...", null);
                serviceContainer.TimersService.Execute(new TimersService.TimersServiceExecutionArgs(TimerNames.all, TimerOptions.stop));
                // Blocks the shutdown thread for one second after the stop request, before any
                // device is reported disconnected.
                Thread.Sleep(1000);
            }
        }
    }
}
