/*
 * Runs the agent's startup sequence as one blocking pass: check that settings were loaded, wait
 * for the device gateway, register devices and wait for completion, report each chamber's
 * connection state, send metadata, process the unsent event queue, wire device-change listeners
 * and start the timers. Each step after the configuration check posts an Info incident while it
 * runs and removes it when done, so the active incidents show which step startup is in. The steps
 * reach other services through the shared service container. Both waits poll every 100 ms with no
 * timeout, so startup stays blocked until the gateway is ready and registration completes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.IO;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    internal class StartupService : Service
    {
        /// <summary>
        /// Set from the RegisterService completion event and polled by
        /// TryRegisterDevicesUntilSuccess.
        /// </summary>
        private bool deviceRegistrationCompleted = false;
        private readonly AppConfiguration appConfiguration;

        public StartupService(ServiceContainer serviceContainer, Logger logger, ActiveIncidents activeIncidents, IDeviceController deviceController, IAgentToCloudConnector cloudConnector, AppConfiguration appConfiguration) : base(serviceContainer, logger, activeIncidents, deviceController, cloudConnector)
        {
            this.appConfiguration = appConfiguration;
        }

        protected override void OnExecute(ServiceExecutionArgs args)
        {
            VerifyConfigFile();
            WaitForDevicesConnection();
            TryRegisterDevicesUntilSuccess();
            ReportConnectionState();
            SendMetaData();
            ProcessEventQueue();
            SubscribeToDeviceChanges();
            StartTimerServices();

            // Clears Info-level incidents once all steps have finished, so none of the progress
            // incidents linger.
            activeIncidents.RemoveAll(AgentIncidentLevel.Info);
        }

        private void SubscribeToDeviceChanges()
        {
            // The as cast yields null when the controller does not implement
            // IDeviceChangesListener, and that null is then assigned to all five services.
            var deviceChangesListener = deviceController as IDeviceChangesListener;
            serviceContainer.RegisterService.DeviceChangesListener = deviceChangesListener;
            serviceContainer.UnregisterService.DeviceChangesListener = deviceChangesListener;
            serviceContainer.MetaDataService.DeviceChangesListener = deviceChangesListener;
            serviceContainer.ConnectService.DeviceChangesListener = deviceChangesListener;
            serviceContainer.DisconnectService.DeviceChangesListener = deviceChangesListener;
        }

        private void VerifyConfigFile()
        {
            // A null AppSettings stops startup with an exception before any device or cloud work
            // begins.
            if (appConfiguration.AppSettings == null)
            {
                throw new Exception("appsettings.json configuration file cannot be found!");
            }
        }

        private void WaitForDevicesConnection()
        {
            var incident = new InfoIncident(AgentIncidentCode.STARTUP_CONNECTING_TO_DEVICES, "Connecting to devices.");
            activeIncidents.AddIncidentAndLog(incident);

            // Expects the controller to also be a PrefetchedDeviceData; Startup is called on it
            // before waiting for the gateway.
            var prefetchedDeviceData = deviceController as PrefetchedDeviceData;
            prefetchedDeviceData.Startup();

            // Polls GatewayReady every 100 ms and blocks the startup thread until it is true.
            while (!deviceController.GatewayReady)
                Thread.Sleep(100);

            activeIncidents.RemoveIncidentAndLog(incident.Key);
            logger.Log("Main", LogLevel.Info, "Connection to device(s) successful!", null);
        }

        private void TryRegisterDevicesUntilSuccess()
        {
            var incident = new InfoIncident(AgentIncidentCode.STARTUP_REGISTERING_DEVICES, "Registering devices.");
            activeIncidents.AddIncidentAndLog(incident);

            // The handler is attached before RegisterDevices runs, so a completion raised during
            // Execute itself still sets the flag instead of being missed.
            serviceContainer.RegisterService.DeviceRegistrationCompleted += RegisterService_DeviceRegistrationCompleted;

            RegisterDevices();

            while (!deviceRegistrationCompleted) { Thread.Sleep(100); }

            // Detaching afterwards keeps later completion events from reaching this handler.
            serviceContainer.RegisterService.DeviceRegistrationCompleted -= RegisterService_DeviceRegistrationCompleted;

            activeIncidents.RemoveIncidentAndLog(incident.Key);
            logger.Log("Main", LogLevel.Info, "Registering devices successful!", null);
        }

        private void RegisterService_DeviceRegistrationCompleted(object sender, List<string> registeredDevicesOnCloud)
        {
            deviceRegistrationCompleted = true;
        }

        /// <summary>
        /// Requests registration of all chambers together with the gateway id in Both mode; it is
        /// public, so it can also be called outside the startup sequence.
        /// </summary>
        public void RegisterDevices()
        {
            var chambers = deviceController.GetChambers();
            var gw = deviceController.GetGateway();

            serviceContainer.RegisterService.Execute(new RegisterService.RegisterServiceExecutionArgs(chambers, gw.DeviceId, RegisterService.RegisterServiceExecutionArgs.RegistrationMode.Both));
        }

        private void ReportConnectionState()
        {
            var incident = new InfoIncident(AgentIncidentCode.STARTUP_CONNECTING_TO_CLOUD, "Connecting to cloud.");
            activeIncidents.AddIncidentAndLog(incident);

            var allChambers = deviceController.GetChambers();

            // Chambers are split by their Connected flag; for example, 3 chambers with 2 connected
            // send 2 to ConnectService and 1 to DisconnectService, and a service is skipped when
            // its subset is empty.
            var connectedChambers = allChambers.Where(chmb => chmb.Connected);
            if (connectedChambers.Count() > 0)
                serviceContainer.ConnectService.Execute(new DeviceService.DeviceServiceExecutionArgs(connectedChambers));

            var disconnectedChambers = allChambers.Where(chmb => chmb.Connected == false);
            if (disconnectedChambers.Count() > 0)
                serviceContainer.DisconnectService.Execute(new DeviceService.DeviceServiceExecutionArgs(disconnectedChambers));

            activeIncidents.RemoveIncidentAndLog(incident.Key);
            logger.Log("Main", LogLevel.Info, "Connection to cloud successful!", null);
        }

        private void SendMetaData()
        {
            var incident = new InfoIncident(AgentIncidentCode.STARTUP_SENDING_METADATA_TO_CLOUD, "Sending metadata to cloud.");
            activeIncidents.AddIncidentAndLog(incident);

            // Send Device information
            var devices = new List<Device> { deviceController.GetGateway() };
            // The gateway always goes first, followed only by the chambers currently connected, so
            // disconnected chambers get no metadata here.
            devices.AddRange(deviceController.GetChambers().Where(chmb => chmb.Connected));
            serviceContainer.MetaDataService.Execute(new MetaDataService.MetaDataServiceExecutionArgs(devices, MetaDataService.MetaDataServiceExecutionArgs.MetaDataMode.Both));

            activeIncidents.RemoveIncidentAndLog(incident.Key);
            logger.Log("Main", LogLevel.Info, "Metadata sent to cloud!", null);
        }

        private void StartTimerServices()
        {
            var incident = new InfoIncident(AgentIncidentCode.STARTUP_STARTING_SERVICES, "Starting services.");
            activeIncidents.AddIncidentAndLog(incident);

            // Timers are started last, after the event queue is processed and the listeners are
            // attached.
            var args = new TimersService.TimersServiceExecutionArgs(TimerNames.all, TimerOptions.start);
            serviceContainer.TimersService.Execute(args);

            activeIncidents.RemoveIncidentAndLog(incident.Key);
            logger.Log("Main", LogLevel.Info, "Timer services started!", null);
        }

        private void ProcessEventQueue()
        {
            var incident = new InfoIncident(AgentIncidentCode.STARTUP_PROCESS_EVENT_QUEUE, "Processing unsent event queue.");
            activeIncidents.AddIncidentAndLog(incident);

            // The cloud connector's event queue is processed only after the connection state and
            // metadata have been reported.
            cloudConnector.ProcessEventQueue();

            activeIncidents.RemoveIncidentAndLog(incident.Key);
            logger.Log("Main", LogLevel.Info, "Unsent event queue processing finished!", null);
        }
    }
}
