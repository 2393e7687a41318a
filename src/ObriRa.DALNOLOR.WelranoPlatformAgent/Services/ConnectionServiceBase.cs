/*
 * Shared base for the connect and disconnect services. When a device changes listener is assigned,
 * it hooks the listener's chamber connection event and the cloud connector's
 * registration-completed event. It forwards both to one-argument abstract methods that each
 * subclass implements. SendInfoEvent wraps a message ID and text in an Info severity Error and
 * hands it to the container's info event service.
 */
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    internal abstract class ConnectionServiceBase : DeviceService
    {
        protected ConnectionServiceBase(ServiceContainer serviceContainer, Logger logger, ActiveIncidents activeIncidents, IDeviceController deviceController, IAgentToCloudConnector cloudConnector)
            : base(serviceContainer, logger, activeIncidents, deviceController, cloudConnector)
        { }

        protected override void SubscribeToDeviceChanges(IDeviceChangesListener deviceChangesListener)
        {
            // Calling the base first keeps whatever hooks the parent class attaches, and the hooks
            // here are added after them.
            base.SubscribeToDeviceChanges(deviceChangesListener);

            deviceChangesListener.ChambersWithChangedConnections += OnChamberConnectionChanged;
            // Attached and detached together with the listener's handler.
            cloudConnector.DeviceRegistrationCompleted += OnDevicesRegistered;
        }

        protected override void UnsubscribeFromDeviceChanges(IDeviceChangesListener deviceChangesListener)
        {
            base.UnsubscribeFromDeviceChanges(deviceChangesListener);

            deviceChangesListener.ChambersWithChangedConnections -= OnChamberConnectionChanged;
            cloudConnector.DeviceRegistrationCompleted -= OnDevicesRegistered;
        }

        protected abstract void OnChamberConnectionChanged(Chamber chamber);

        /// <summary>
        /// These private overloads match the event handler signature and drop the sender, so
        /// subclasses see only the chamber or the ID list.
        /// </summary>
        private void OnChamberConnectionChanged(object sender, Chamber e)
        {
            OnChamberConnectionChanged(e);
        }

        protected abstract void OnDevicesRegistered(List<string> deviceIDs);

        private void OnDevicesRegistered(object sender, List<string> deviceIDs)
        {
            OnDevicesRegistered(deviceIDs);
        }

        protected void SendInfoEvent(Device device, int errorId, string text)
        {
            // The source is always Gateway, even when the event concerns a chamber; the device
            // argument tells which device it is about.
            Error error = new Error(errorId, text, Severity.Info, Source.Gateway);
            serviceContainer.InfoEventService.Execute(new InfoEventService.InfoEventServiceExecutionArgs(device, error));

        }
    }
}
