/*
 * Connects devices to the cloud connector. A gateway is connected directly; any other device must
 * be a chamber, which is connected and then announced with a "Chamber online" info event. Connects
 * start through the base Execute arguments, when a chamber's connection turns on, and after device
 * registration completes for chambers that are already connected. Each connect then records the
 * current UTC time in LastDataTransmittedAt.
 */
using System;
using System.Threading.Tasks;
using ObriRa.DALNOLOR.Simpati.Lib.Globals;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    internal class ConnectService : ConnectionServiceBase
    {
        public ConnectService(ServiceContainer serviceContainer, Logger logger, ActiveIncidents activeIncidents, IDeviceController deviceController, IAgentToCloudConnector cloudConnector)
            : base(serviceContainer, logger, activeIncidents, deviceController, cloudConnector)
        { }

        protected override void Execute(Device device)
        {
            Connect(device);
        }

        private void Connect(Device device)
        {
            // A device that is neither a gateway nor a chamber makes ExpectDeviceToBeChamber throw
            // before anything is connected or sent.
            if (device is Gateway)
            {
                cloudConnector.Connect(device as Gateway);
            }
            else
            {
                cloudConnector.Connect(ExpectDeviceToBeChamber(device));
                // The info event follows the connect, so it goes out only if the connect call
                // returned without throwing.
                SendInfoEvent(device, (int)MSG_ID.WPAGENT_CHAMBER_CONNECTED, "Chamber online");
            }
            LastDataTransmittedAt = DateTime.UtcNow;
        }
        
        protected override void OnChamberConnectionChanged(Chamber chamber)
        {
            if (chamber.Connected)
            {
                // Runs on a thread-pool task so the event raiser isn't blocked. It runs through
                // Execute, so a failed connect becomes an incident.
                Task.Run(() => { Execute(new DeviceServiceExecutionArgs(chamber)); });
            }
        }

        protected override void OnDevicesRegistered(System.Collections.Generic.List<string> deviceIDs)
        {
            foreach (string deviceID in deviceIDs)
            {
                Chamber chamber = deviceController.GetChamber(new ChamberSerialNumber(deviceID));
                // Only chambers reported as connected are handled. This runs synchronously on the
                // thread that raised the registration event, one chamber after another.
                if (chamber.Connected)
                {
                    Execute(chamber);
                }
            }
        }
    }
}
