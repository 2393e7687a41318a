/*
 * Base for services that act on devices. OnExecute takes DeviceServiceExecutionArgs and passes
 * either one device or a list to Execute, which subclasses implement per device. The class also
 * owns the optional device changes listener. Assigning a new listener detaches the hooks from the
 * old one and attaches them to the new one through virtual subscribe methods that subclasses
 * override. Helpers check argument and device types and throw ArgumentException on a mismatch.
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
    internal abstract class DeviceService : Service
    {
        /// <summary>
        /// Each constructor sets only one of Device and DeviceList; the parameterless one sets
        /// neither.
        /// </summary>
        internal class DeviceServiceExecutionArgs : ServiceExecutionArgs
        {
            public Device Device { get; set; }
            public IEnumerable<Device> DeviceList { get; set; }

            public DeviceServiceExecutionArgs()
            { }

            public DeviceServiceExecutionArgs(Device device)
            {
                this.Device = device;
            }

            public DeviceServiceExecutionArgs(IEnumerable<Device> deviceList)
            {
                this.DeviceList = deviceList;
            }
        }

        private IDeviceChangesListener deviceChangesListener = null;

        protected DeviceService(ServiceContainer serviceContainer, Logger logger, ActiveIncidents activeIncidents, IDeviceController deviceController, IAgentToCloudConnector cloudConnector)
            : base(serviceContainer, logger, activeIncidents, deviceController, cloudConnector)
        { }

        protected override void OnExecute(ServiceExecutionArgs args)
        {            
            DeviceServiceExecutionArgs deviceServiceArgs = ExpectDeviceServiceExecutionArgs(args);

            // A single device takes precedence. If both are set, DeviceList is ignored, and if
            // neither is set the call does nothing.
            if (deviceServiceArgs.Device != null)
            {
                Execute(deviceServiceArgs.Device);
            }
            else if (deviceServiceArgs.DeviceList != null)
            {
                Execute(deviceServiceArgs.DeviceList);
            }
        }

        protected DeviceServiceExecutionArgs ExpectDeviceServiceExecutionArgs(ServiceExecutionArgs args)
        {
            if (!(args is DeviceServiceExecutionArgs deviceServiceArgs))
            {
                throw new ArgumentException($"Parameter must be of type {typeof(DeviceServiceExecutionArgs)}", nameof(args));
            }

            return deviceServiceArgs;
        }

        protected virtual void Execute(IEnumerable<Device> devices)
        {
            // Devices run one after another in enumeration order. An exception from one device
            // ends the loop, so the devices after it are not processed.
            foreach(Device device in devices)
            {
                Execute(device);
            }
        }

        protected abstract void Execute(Device device);

        protected Chamber ExpectDeviceToBeChamber(Device device)
        {
            if (!(device is Chamber chamber))
            {
                throw new ArgumentException($"Device must be of type {typeof(Chamber)}", nameof(device));
            }

            return chamber;
        }

        public IDeviceChangesListener DeviceChangesListener 
        {
            get => deviceChangesListener;
            internal set
            {
                // Assigning the same listener again is a no-op, so handlers are never attached
                // twice to one listener. Assigning null only unsubscribes from the old listener.
                if (deviceChangesListener != value)
                {
                    if (deviceChangesListener != null)
                    {
                        UnsubscribeFromDeviceChanges(deviceChangesListener);
                    }
                    deviceChangesListener = value;
                    if (deviceChangesListener != null)
                    {
                        SubscribeToDeviceChanges(deviceChangesListener);
                    }
                }
            }
        }

        /// <summary>
        /// Empty by default. Subclasses add their event hooks here and remove the same hooks in
        /// UnsubscribeFromDeviceChanges.
        /// </summary>
        protected virtual void SubscribeToDeviceChanges(IDeviceChangesListener deviceChangesListener)
        { }

        protected virtual void UnsubscribeFromDeviceChanges(IDeviceChangesListener deviceChangesListener)
        { }

    }
}
