/*
 * Starts and stops one chamber manually through the device connector, using the chamber's mode and
 * state flags. Each start or stop first reads the operating info and refuses a chamber whose state
 * lacks the CONNECTED flag. The command is sent only when the chamber is not already where it
 * should be, so repeated calls are harmless. The two Is... queries read the same flags but skip
 * the connection check.
 */
using System;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Constants;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices
{
    /// <summary>
    /// Manual start and stop of one chamber, judged by its operating mode and state.
    /// </summary>
    internal class ChamberOperation
    {
        /// <summary>
        /// The chamber's index as the connector counts chambers, 1-based.
        /// </summary>
        private readonly int chamberIndex;
        private readonly IAgentToDevicesConnector connector;

        public ChamberOperation(int chamberIndex, IAgentToDevicesConnector connector)
        {
            this.chamberIndex = chamberIndex;
            this.connector = connector;
        }

        /// <summary>
        /// A chamber already started manually is left as it is; one running an automatic program
        /// is not taken over.
        /// </summary>
        public void StartManual()
        {
            var info = GetConnectedOperatingInfo();
            // Only Auto together with Run is refused; a chamber in Auto mode that is not running
            // is started manually like any other.
            if (info.OperatingMode.HasFlag(ChamberOperationModes.Auto) && info.OperatingState.HasFlag(ChamberOperationStates.Run))
            {
                throw new InvalidOperationException($"Chamber {chamberIndex} runs an automatic program and cannot be started manually.");
            }
            // Already started means both Manual and Run are set, so a chamber running in some
            // other mode still gets StartChamber.
            if (!IsStarted(info))
            {
                connector.StartChamber(chamberIndex);
            }
        }

        public void StopManual()
        {
            // Stopped means only that Run is clear, whatever the mode, so StopChamber is sent to
            // any running chamber, automatic programs included.
            if (!IsStopped(GetConnectedOperatingInfo()))
            {
                connector.StopChamber(chamberIndex);
            }
        }

        /// <summary>
        /// These read the info without the CONNECTED check, so a disconnected chamber reports
        /// whatever flags the connector returns.
        /// </summary>
        public bool IsChamberStarted() => IsStarted(connector.GetChamberOperatingInfo(chamberIndex));

        public bool IsChamberStopped() => IsStopped(connector.GetChamberOperatingInfo(chamberIndex));

        private static bool IsStarted(ChamberOperatingInfo info) =>
            info.OperatingMode.HasFlag(ChamberOperationModes.Manual) && info.OperatingState.HasFlag(ChamberOperationStates.Run);

        private static bool IsStopped(ChamberOperatingInfo info) => !info.OperatingState.HasFlag(ChamberOperationStates.Run);

        private ChamberOperatingInfo GetConnectedOperatingInfo()
        {
            var info = connector.GetChamberOperatingInfo(chamberIndex);
            if (!info.OperatingState.HasFlag(ChamberOperationStates.CONNECTED))
            {
                throw new InvalidOperationException($"Chamber {chamberIndex} is not connected.");
            }
            return info;
        }
    }
}
