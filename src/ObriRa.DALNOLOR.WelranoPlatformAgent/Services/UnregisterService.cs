/*
 * Unregisters chambers from the cloud when they leave the device list. It subscribes to
 * ChamberRemoved on top of the base class subscriptions and removes that handler again when
 * unsubscribing. Each removal goes through the base Execute with the chamber wrapped in execution
 * arguments. The override here requires a Chamber, unregisters it through the cloud connector and
 * records when data was last transmitted.
 */
using System;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    /// <summary>
    /// Unregisters a chamber from the cloud when it is removed from the devices.
    /// </summary>
    internal class UnregisterService : DeviceService
    {
        public UnregisterService(ServiceContainer serviceContainer, Logger logger, ActiveIncidents activeIncidents, IDeviceController deviceController, IAgentToCloudConnector cloudConnector)
            : base(serviceContainer, logger, activeIncidents, deviceController, cloudConnector)
        {
        }

        protected override void Execute(Device device)
        {
            cloudConnector.Unregister(ExpectDeviceToBeChamber(device));
            // Set only after Unregister returns, so a failed call leaves the previous time in
            // place.
            LastDataTransmittedAt = DateTime.UtcNow;
        }

        protected override void SubscribeToDeviceChanges(IDeviceChangesListener deviceChangesListener)
        {
            base.SubscribeToDeviceChanges(deviceChangesListener);
            // Pairs with the removal in UnsubscribeFromDeviceChanges; without that removal, the
            // service would keep unregistering chambers after being unsubscribed.
            deviceChangesListener.ChamberRemoved += OnChamberRemoved;
        }

        protected override void UnsubscribeFromDeviceChanges(IDeviceChangesListener deviceChangesListener)
        {
            base.UnsubscribeFromDeviceChanges(deviceChangesListener);
            deviceChangesListener.ChamberRemoved -= OnChamberRemoved;
        }

        private void OnChamberRemoved(object sender, Chamber chamber)
        {
            // Runs through Execute, so a failure becomes an incident instead of reaching the
            // device data thread.
            Execute(new DeviceServiceExecutionArgs(chamber));
        }
    }
}
