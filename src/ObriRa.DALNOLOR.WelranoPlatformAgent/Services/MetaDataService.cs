/*
 * Pushes device meta data and chamber profiles to the cloud connector, either on an explicit
 * execution or in reaction to device and cloud events. OnExecute unwraps
 * MetaDataServiceExecutionArgs and sends a single device or a list to Execute(Device,
 * MetaDataMode), the one place that publishes. Gateways get meta data whatever the mode, while
 * chambers are skipped when disconnected and otherwise get meta data, profiles or both.
 * SubscribeToDeviceChanges maps each kind of change to a mode, and UnsubscribeFromDeviceChanges
 * detaches exactly the same handlers.
 */
using System;
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    internal class MetaDataService : DeviceService
    {
        #region Constructor

        public MetaDataService(ServiceContainer serviceContainer, Logger logger, ActiveIncidents activeIncidents, IDeviceController deviceController, IAgentToCloudConnector cloudConnector)
        : base(serviceContainer, logger, activeIncidents, deviceController, cloudConnector)
        {
        }

        #endregion
        #region nested members

        /// <summary>
        /// Carries either one device or a device list, through the base args, plus the publish
        /// mode.
        /// </summary>
        internal class MetaDataServiceExecutionArgs : DeviceServiceExecutionArgs
        {
            /// <summary>
            /// MetaData and ProfileData each select one publish call for chambers, and Both makes
            /// Execute make both calls, meta data first.
            /// </summary>
            internal enum MetaDataMode
            {
                MetaData,
                ProfileData,
                Both
            }

            public MetaDataMode Mode { get; private set; }

            public MetaDataServiceExecutionArgs(IEnumerable<Device> deviceList, MetaDataMode mode)
                : base(deviceList)
            {
                this.Mode = mode;
            }

            /// <summary>
            /// Mode is not assigned here, so it keeps the enum default MetaData, and a single
            /// device passed this way gets only meta data published.
            /// </summary>
            public MetaDataServiceExecutionArgs(Device device)
                : base(device)
            { }

        }

        #endregion

        #region Methods

        protected override void OnExecute(Service.ServiceExecutionArgs args)
        {
            var sArgs = ExpectMetaDataServiceExecutionArgs(args);

            // A set Device wins, and the list is used only when Device is null.
            if (sArgs.Device != null)
                Execute(sArgs.Device, sArgs.Mode);
            else
                Execute(sArgs.DeviceList, sArgs.Mode);
        }

        protected MetaDataServiceExecutionArgs ExpectMetaDataServiceExecutionArgs(Service.ServiceExecutionArgs args)
        {
            var sArgs = args as MetaDataServiceExecutionArgs;
            // A null args also fails this test, so null ends in the same ArgumentException.
            if (!(args is MetaDataServiceExecutionArgs))
                throw new ArgumentException($"Parameter must be of type {typeof(MetaDataServiceExecutionArgs)}", nameof(args));

            return sArgs;
        }

        protected void Execute(Device device, MetaDataServiceExecutionArgs.MetaDataMode mode)
        {
            // Handle gateway and chambers different from each other. 
            if (device is Gateway gw)
                cloudConnector.PublishMetaData(gw);
            else
            {
                var chamber = device as Chamber;
                // A disconnected chamber is skipped entirely, including the timestamp update
                // below.
                if (!chamber.Connected)
                    return;

                // ProfileData skips this call and MetaData skips the next one, so Both is the only
                // mode that sends both.
                if(mode != MetaDataServiceExecutionArgs.MetaDataMode.ProfileData)
                    cloudConnector.PublishMetaData(chamber);

                if(mode != MetaDataServiceExecutionArgs.MetaDataMode.MetaData)
                    cloudConnector.PublishProfiles(chamber);
            }

            // Set after every gateway publish and after every connected chamber publish, whatever
            // the mode.
            LastDataTransmittedAt = DateTime.UtcNow;
        }

        protected void Execute(IEnumerable<Device> deviceList, MetaDataServiceExecutionArgs.MetaDataMode mode)
        {
            foreach (var device in deviceList)
                Execute(device, mode);
        }

        /// <summary>
        /// The single-argument overload from DeviceService carries no mode, so all publishing goes
        /// through the two-argument overload instead.
        /// </summary>
        protected override void Execute(Device device)
        {
            throw new NotImplementedException("Use method Execute(Device, MetaDataMode)!");
        }

        protected override void SubscribeToDeviceChanges(IDeviceChangesListener deviceChangesListener)
        {
            base.SubscribeToDeviceChanges(deviceChangesListener);
            deviceChangesListener.ChamberMetaDataChanged += OnChamberMetaDataChanged;
            deviceChangesListener.GatewayMetaDataChanged += OnGatewayMetaDataChanged;
            deviceChangesListener.ChamberProfileChanged += OnChamberProfileChanged;
            deviceChangesListener.ChambersWithChangedConnections += OnChamberConnectionChanged;

            // Cloud registration is a further trigger, so it is attached here with the device
            // events and detached in UnsubscribeFromDeviceChanges.
            cloudConnector.DeviceRegistrationCompleted += CloudConnector_DeviceRegistrationCompleted;
        }

        /// <summary>
        /// A connection change sends everything (Both), but only when the chamber is now connected.
        /// </summary>
        void OnChamberConnectionChanged(object sender, Chamber chamber)
        {
            // Transmit chamber meta data and profiles on connect.
            if (chamber.Connected)
                Execute(chamber, MetaDataServiceExecutionArgs.MetaDataMode.Both);
        }

        void CloudConnector_DeviceRegistrationCompleted(object sender, List<string> deviceIDs)
        {
            // Each registered ID is read as a chamber serial number, and the chamber found is sent
            // with Both, still subject to the connected check in Execute.
            foreach (var deviceID in deviceIDs)
                Execute(deviceController.GetChamber(new ChamberSerialNumber(deviceID)), MetaDataServiceExecutionArgs.MetaDataMode.Both);
        }

        protected override void UnsubscribeFromDeviceChanges(IDeviceChangesListener deviceChangesListener)
        {
            base.UnsubscribeFromDeviceChanges(deviceChangesListener);
            // These removals must mirror the subscriptions one for one, because a handler left
            // attached keeps publishing after unsubscribe.
            deviceChangesListener.ChamberMetaDataChanged -= OnChamberMetaDataChanged;
            deviceChangesListener.GatewayMetaDataChanged -= OnGatewayMetaDataChanged;
            deviceChangesListener.ChamberProfileChanged -= OnChamberProfileChanged;
            deviceChangesListener.ChambersWithChangedConnections -= OnChamberConnectionChanged;

            cloudConnector.DeviceRegistrationCompleted -= CloudConnector_DeviceRegistrationCompleted;

        }

        void OnGatewayMetaDataChanged(object sender, Gateway e)
        {
            // The gateway branch of Execute ignores the mode, so MetaData here only keeps the call
            // form uniform.
            Execute(e, MetaDataServiceExecutionArgs.MetaDataMode.MetaData);
        }
        void OnChamberMetaDataChanged(object sender, Chamber e)
        {
            Execute(e, MetaDataServiceExecutionArgs.MetaDataMode.MetaData);
        }
        void OnChamberProfileChanged(object sender, Chamber e)
        {
            // A profile change sends only the profiles, not the meta data.
            Execute(e, MetaDataServiceExecutionArgs.MetaDataMode.ProfileData);
        }
        #endregion

    }
}
