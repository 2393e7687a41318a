/*
 * Registers chambers with the cloud connector, either one chamber at a time or a gateway's whole
 * chamber list, both on request and in response to device-change notifications. For a list, the
 * registration mode decides which of two connector calls run. When the connector reports completed
 * registrations, the service re-raises that event and clears the chamber-not-registered incident
 * for each reported device ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    internal class RegisterService : DeviceService
    {
        /// <summary>
        /// Starts with an empty handler, so raising it never finds it null even without
        /// subscribers.
        /// </summary>
        public event EventHandler<List<string>> DeviceRegistrationCompleted = delegate { };

        public RegisterService(ServiceContainer serviceContainer,
            Logger logger,
            ActiveIncidents activeIncidents,
            IDeviceController deviceController,
            IAgentToCloudConnector cloudConnector) :
            base(serviceContainer, logger, activeIncidents, deviceController, cloudConnector)
        {
            // Subscribe to cloud connector (for disabling alerts if chamber becomes registered)
            cloudConnector.DeviceRegistrationCompleted += CloudConnector_DeviceRegistrationCompleted;
        }

        /// <summary>
        /// A Device takes priority over a list. If both are null, nothing is done, but
        /// LastInvokedAt has still been set by Service.Execute.
        /// </summary>
        protected override void OnExecute(ServiceExecutionArgs args)
        {
            var registerServiceArgs = ExpectRegisterServiceExecutionArgs(args);

            if (registerServiceArgs.Device != null)
            {
                Execute(registerServiceArgs.Device);
            }
            else if (registerServiceArgs.DeviceList != null)
            {
                Execute(registerServiceArgs.GatewayDeviceId, registerServiceArgs.DeviceList, registerServiceArgs.Mode);
            }
        }

        protected RegisterServiceExecutionArgs ExpectRegisterServiceExecutionArgs(ServiceExecutionArgs args)
        {
            RegisterServiceExecutionArgs specArgs = args as RegisterServiceExecutionArgs;
            if (!(args is RegisterServiceExecutionArgs))
                throw new ArgumentException(string.Format("Parameter must be of type {0}",
                    typeof(RegisterServiceExecutionArgs)), nameof(args));

            return specArgs;
        }

        protected override void Execute(Device device)
        {
            cloudConnector.Register(ExpectDeviceToBeChamber(device));
            LastDataTransmittedAt = DateTime.UtcNow;
        }

        /// <summary>
        /// Non-chamber devices are filtered out. RegisterAndGetTokens only registers, UpdateCloud
        /// only reports, and Both registers first and then reports.
        /// </summary>
        protected void Execute(string gatewayDeviceId, IEnumerable<Device> devices, RegisterServiceExecutionArgs.RegistrationMode mode)
        {
            List<Chamber> chambers = new List<Chamber>(devices.OfType<Chamber>());

            if (mode != RegisterServiceExecutionArgs.RegistrationMode.UpdateCloud)
            {
                cloudConnector.RegisterAll(gatewayDeviceId, chambers);
            }

            if (mode != RegisterServiceExecutionArgs.RegistrationMode.RegisterAndGetTokens)
            {
                cloudConnector.ReportRegisteredDevices(gatewayDeviceId, chambers);
            }

            // This is set after the calls return, even for an empty chamber list. A connector
            // exception skips it.
            LastDataTransmittedAt = DateTime.UtcNow;
        }

        private void CloudConnector_DeviceRegistrationCompleted(object sender, List<string> registeredDevicesOnCloud)
        {
            DeviceRegistrationCompleted?.Invoke(this, registeredDevicesOnCloud);

            // Each device ID the cloud reports clears its own incident, keyed by code and ID.
            foreach (var deviceUdid in registeredDevicesOnCloud)
            {
                activeIncidents.RemoveIncidentAndLog(new AgentIncidentKey(AgentIncidentCode.CHAMBER_NOT_REGISTERED, deviceUdid));
            }
        }

        /// <summary>
        /// The base subscriptions are kept, and the two chamber events are added to them.
        /// </summary>
        protected override void SubscribeToDeviceChanges(IDeviceChangesListener deviceChangesListener)
        {
            base.SubscribeToDeviceChanges(deviceChangesListener);

            // Chamber change
            deviceChangesListener.ChamberAdded += OnChamberAdded;
            deviceChangesListener.ChamberListChanged += OnChamberListChanged;
        }

        protected override void UnsubscribeFromDeviceChanges(IDeviceChangesListener deviceChangesListener)
        {
            base.UnsubscribeFromDeviceChanges(deviceChangesListener);

            // These must be the same handler methods used when subscribing, or later subscriptions
            // would deliver each change twice.
            deviceChangesListener.ChamberListChanged -= OnChamberListChanged;
            deviceChangesListener.ChamberAdded -= OnChamberAdded;
        }

        private void OnChamberAdded(object sender, Chamber e)
        {
            // This calls the override directly, not Service.Execute. So LastInvokedAt is not
            // updated, and an AgentException is not turned into an incident at this point.
            Execute(e);
        }

        private void OnChamberListChanged(object sender, ChamberListChangedEventArgs e)
        {
            // A list change always runs both steps: registering first, then reporting the current
            // chambers.
            Execute(e.GatewayDeviceId, e.CurrentChambers, RegisterServiceExecutionArgs.RegistrationMode.Both);
        }

        internal class RegisterServiceExecutionArgs : DeviceServiceExecutionArgs
        {
            public string GatewayDeviceId { get; private set; }

            internal enum RegistrationMode
            {
                RegisterAndGetTokens,
                UpdateCloud,
                Both
            }

            /// <summary>
            /// The default only applies to the single-device constructor, and the single-device
            /// path never reads Mode.
            /// </summary>
            public RegistrationMode Mode { get; private set; } = RegistrationMode.UpdateCloud;

            public RegisterServiceExecutionArgs(IEnumerable<Device> deviceList, string gatewayDeviceId, RegistrationMode mode) :
                base(deviceList)
            {
                this.GatewayDeviceId = gatewayDeviceId;
                this.Mode = mode;
            }

            public RegisterServiceExecutionArgs(Device device) : base(device)
            {
            }
        }
    }
}
