/*
 * Turns a chamber's operating flags from the device controller into a mode and state pair, and
 * sends that pair to the cloud only when it differs from the last one sent for that chamber.
 * Execute accepts a device and treats it as a chamber. TransmitStateForChamber then reads the
 * operating info, calculates the pair against the previous state, and records what was sent in a
 * per-chamber history. The calculation is split into mode, raw state and a started-after-paused
 * correction, and the read, compare, send and record all run under one lock.
 */
using System;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Constants;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Caches;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    internal class StateService : DeviceService
    {
        private object serviceLock = new object();

        /// <summary>
        /// Remembers the last mode and state sent for each chamber index; it lives only in memory,
        /// so a new instance starts with no history.
        /// </summary>
        private TrafficHistory trafficHistory = new TrafficHistory();

        public StateService(ServiceContainer serviceContainer,
                            Logger logger,
                            ActiveIncidents activeIncidents,
                            IDeviceController deviceController,
                            IAgentToCloudConnector cloudConnector) : base(serviceContainer, logger, activeIncidents, deviceController, cloudConnector)
        {
        }

        protected override void Execute(Device device)
        {
            var chamber = ExpectDeviceToBeChamber(device);
            TransmitStateForChamber(chamber);
        }

        private void TransmitStateForChamber(Chamber chamber)
        {
            // The lock spans read, compare, send and record, so two concurrent calls cannot both
            // see the old pair and send the same change twice.
            lock (serviceLock)
            {
                ChamberOperatingInfo opInfo = GetChamberOperatingInfo(chamber.Index);

                ModeAndState lastModeAndState = trafficHistory.GetLastModeAndState(chamber.Index);
                // On the first call for a chamber there is no history, so previousState is null
                // and no continued correction can apply.
                ModeAndState newModeAndState = CalculateModeAndState(opInfo, lastModeAndState?.State);

                // Nothing is sent when the pair matches the last one, and the history is updated
                // only after a send.
                if (!newModeAndState.Equals(lastModeAndState))
                {
                    TransmitStateEvent(newModeAndState, chamber);
                    trafficHistory.SetLastModeAndState(chamber.Index, newModeAndState);
                }
            }
        }

        internal ModeAndState CalculateModeAndState(ChamberOperatingInfo opInfo, ChamberState? previousState)
        {
            ChamberMode chamberMode = CalculateChamberMode(opInfo.OperatingMode);
            ChamberState chamberState = CalculateChamberState(opInfo);

            // Example: the previous state was paused and the chamber is now auto and running, so
            // started becomes continued; on the next poll the previous state is continued, so the
            // result stays continued and matches history instead of sending a new started event.
            if (IsStartedAfterPaused(chamberMode, chamberState, previousState))
            {
                chamberState = ChamberState.continued;
            }

            return new ModeAndState { Mode = chamberMode, State = chamberState };
        }

        private static bool IsStartedAfterPaused(ChamberMode chamberMode, ChamberState chamberState, ChamberState? previousState)
        {
            if ((chamberMode == ChamberMode.auto) &&
                (chamberState == ChamberState.started) &&
                (previousState == ChamberState.paused || previousState == ChamberState.continued))
            {
                return true;
            }
            return false;
        }

        private ChamberOperatingInfo GetChamberOperatingInfo(int chamberIndex)
        {
            return deviceController.GetChamberOperatingInfo(chamberIndex);
        }

        internal ChamberMode CalculateChamberMode(ChamberOperationModes operatingMode)
        {
            // Any value containing the Auto flag maps to auto; everything else, including no
            // flags, maps to manual.
            return operatingMode.HasFlag(ChamberOperationModes.Auto) ? ChamberMode.auto : ChamberMode.manual;
        }

        internal ChamberState CalculateChamberState(ChamberOperatingInfo currentOperatingInfo)
        {
            if (currentOperatingInfo.OperatingMode.HasFlag(ChamberOperationModes.Auto))
            {
                return CalcStateForAutoMode(currentOperatingInfo);
            }
            else // Manual mode
            {
                return CalcStateForManualMode(currentOperatingInfo.OperatingState);
            }
        }

        private ChamberState CalcStateForAutoMode(ChamberOperatingInfo currentOperatingInfo)
        {
            // The order sets precedence: WaitingForStart beats Paused, which beats the Run state,
            // so Auto|Paused with Run reports paused.
            if (currentOperatingInfo.OperatingMode.HasFlag(ChamberOperationModes.WaitingForStart))
            {
                return ChamberState.planned;
            }
            else if (currentOperatingInfo.OperatingMode.HasFlag(ChamberOperationModes.Paused))
            {
                return ChamberState.paused;
            }
            else if (currentOperatingInfo.OperatingState.HasFlag(ChamberOperationStates.Run))
            {
                return ChamberState.started;
            }
            else
            {
                return ChamberState.stopped;
            }
        }

        private ChamberState CalcStateForManualMode(ChamberOperationStates opState)
        {
            // Manual mode ignores the mode flags and looks only at Run.
            if (opState.HasFlag(ChamberOperationStates.Run))
            {
                return ChamberState.started;
            }
            else
            {
                return ChamberState.stopped;
            }
        }

        private void TransmitStateEvent(ModeAndState modeAndState, Chamber chamber)
        {
            cloudConnector.SendModeAndState(chamber, modeAndState);
            // Records the UTC time of this send on the inherited LastDataTransmittedAt property.
            LastDataTransmittedAt = DateTime.UtcNow;
        }
    }
}
