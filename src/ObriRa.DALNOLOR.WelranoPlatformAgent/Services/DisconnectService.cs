/*
 * Disconnects chambers from the cloud connector, announcing each one with a "Chamber offline" info
 * event first. A gateway request disconnects every chamber the device controller lists, but not
 * the gateway itself. Any other device must be a chamber and is handled alone. The service reacts
 * to chambers whose connection turns off and to registration completions for chambers already
 * offline, and it records the time in LastDataTransmittedAt after each run.
 */
using System.Threading;
using System.Threading.Tasks;
using ObriRa.DALNOLOR.Simpati.Lib.Globals;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    internal class DisconnectService : ConnectionServiceBase
    {
        public DisconnectService(ServiceContainer serviceContainer, Logger logger, ActiveIncidents activeIncidents, IDeviceController deviceController, IAgentToCloudConnector cloudConnector)
            : base(serviceContainer, logger, activeIncidents, deviceController, cloudConnector)
        { }

        protected override void Execute(Device device)
        {
            if (device is Gateway)
            {
                Disconnect(deviceController.GetChambers());
            }
            else
            {
                Disconnect(new System.Collections.Generic.List<Chamber>() { ExpectDeviceToBeChamber(device) });
            }
            LastDataTransmittedAt = System.DateTime.UtcNow;
        }

        private void Disconnect(System.Collections.Generic.List<Chamber> allChambers)
        {
            foreach (Chamber c in allChambers)
            {
                SendInfoEvent(c, (int)MSG_ID.WPAGENT_CHAMBER_DISCONNECTED, "Chamber offline"); // Apparently it is important to send InfoEvents BEFORE D2C disconnect
            }
            // The one-second pause blocks the calling thread between the last info event and the
            // first disconnect. A gateway request pauses only once for the whole list.
            Thread.Sleep(1000);
            foreach (Chamber c in allChambers)
            {
                cloudConnector.Disconnect(c);
            }
        }

        protected override void OnChamberConnectionChanged(Chamber chamber)
        {
            if (!chamber.Connected)
            {
                // This calls the per-device override directly on a thread-pool task, so the event
                // raiser does not wait through the one-second pause.
                Task.Run(() => { Execute(chamber); });
            }
        }

        protected override void OnDevicesRegistered(System.Collections.Generic.List<string> deviceIDs)
        {
            foreach (string deviceID in deviceIDs)
            {
                Chamber chamber = deviceController.GetChamber(new ChamberSerialNumber(deviceID));
                // Registration handling runs synchronously, so each offline chamber adds its own
                // one-second pause on the raising thread.
                if (!chamber.Connected)
                {
                    Execute(chamber);
                }
            }
        }
    }
}
