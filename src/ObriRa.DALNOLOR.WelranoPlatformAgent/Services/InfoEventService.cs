/*
 * Turns changes in a chamber's telemetry settings into informational events and sends them to the
 * cloud. OnExecute either sends a ready-made event, checks one chamber, or passes a device list
 * on. A chamber check reads current telemetry from the device controller and compares it with the
 * last snapshot cached under the chamber index. It emits one event per changed set point or
 * warn/alarm min/max, or a single structure-changed event when profile count or IDs differ. It
 * compares only outside Auto mode, but refreshes the cache on every non-null read, so changes made
 * during Auto mode are never reported afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using ObriRa.DALNOLOR.Simpati.Lib.Globals;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Constants;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    internal class InfoEventService : DeviceService
    {
        /// <summary>
        /// Last non-null telemetry per chamber index. Changes are found only between consecutive
        /// reads, so the first read of a chamber just stores a baseline and sends nothing.
        /// </summary>
        private ConcurrentDictionary<int, TelemetryDataSet> previousTelemetryDataCache =
            new ConcurrentDictionary<int, TelemetryDataSet>();

        /// <summary>
        /// The en-US culture makes the event text use a dot as decimal separator whatever the
        /// machine culture is.
        /// </summary>
        private readonly CultureInfo UsFormat = new CultureInfo("en-US");

        public InfoEventService(ServiceContainer serviceContainer,
            Logger logger,
            ActiveIncidents activeIncidents,
            IDeviceController deviceController,
            IAgentToCloudConnector cloudConnector) :
            base(serviceContainer, logger, activeIncidents, deviceController, cloudConnector)
        {
        }

        /// <summary>
        /// A null argument also fails the type test, so it throws ArgumentException rather than
        /// returning null.
        /// </summary>
        protected InfoEventServiceExecutionArgs ExpectInfoEventServiceExecutionArgs(ServiceExecutionArgs args)
        {
            InfoEventServiceExecutionArgs specArgs = args as InfoEventServiceExecutionArgs;
            if (!(args is InfoEventServiceExecutionArgs))
                throw new ArgumentException(string.Format("Parameter must be of type {0}",
                    typeof(InfoEventServiceExecutionArgs)), nameof(args));

            return specArgs;
        }

        /// <summary>
        /// A preset InfoEvent takes priority over any comparison; otherwise a single Device is
        /// checked before the list is used.
        /// </summary>
        protected override void OnExecute(ServiceExecutionArgs args)
        {
            var infoEventServiceArgs = ExpectInfoEventServiceExecutionArgs(args);
            if (infoEventServiceArgs.InfoEvent != null)
            {
                var chamber = ExpectDeviceToBeChamber(infoEventServiceArgs.Device);
                CompleteEventAndSend(chamber, infoEventServiceArgs.InfoEvent);
            }
            else if (infoEventServiceArgs.Device != null)
            {
                Execute(infoEventServiceArgs.Device);
            }
            else
            {
                Execute(infoEventServiceArgs.DeviceList);
            }
        }

        protected override void Execute(Device device)
        {
            Chamber chamber = ExpectDeviceToBeChamber(device);

            DetectTelemetryChangesAndTransmitEvents(chamber);
        }

        private void DetectTelemetryChangesAndTransmitEvents(Chamber chamber)
        {
            TelemetryDataSet currentTelemetry = GetTelemetryData(chamber);
            // The Auto mode query runs on every check, before the cache lookup. A chamber with no
            // cached snapshot yet produces no events.
            if (IsNotInAutoMode(chamber) && previousTelemetryDataCache.TryGetValue(chamber.Index, out var previousTelemetry))
            {
                var infoEvents = DetectChangedValues(currentTelemetry, previousTelemetry);
                foreach (var infoEvent in infoEvents)
                {
                    CompleteEventAndSend(chamber, infoEvent);
                }
            }

            // A null read leaves the old snapshot in place, so the next good read is compared with
            // the last good one.
            if(currentTelemetry!=null)
                previousTelemetryDataCache[chamber.Index] = currentTelemetry;
        }

        private TelemetryDataSet GetTelemetryData(Chamber chamber)
        {
            return deviceController.GetTelemetryDataSet(chamber);
        }

        private bool IsNotInAutoMode(Chamber chamber)
        {
            ChamberOperatingInfo chamberOperatingInfo = deviceController.GetChamberOperatingInfo(chamber.Index);
            // OperatingMode is a flag set: any combination that includes Auto counts as Auto mode.
            return !chamberOperatingInfo.OperatingMode.HasFlag(ChamberOperationModes.Auto);
        }

        private List<Error> DetectChangedValues(TelemetryDataSet currentTelemetry, TelemetryDataSet previousTelemetry)
        {
            List<Error> infoEvents = new List<Error>();
            // No current data means no events; the caller then also keeps the previous snapshot.
            if (currentTelemetry == null)
                return infoEvents;

            // A structure change replaces all per-value events. It is also the precondition for
            // the loop below, because equal counts and IDs guarantee that index i refers to the
            // same profile in both lists.
            if (IsProfileStructureChanged(currentTelemetry, previousTelemetry))
            {
                infoEvents.Add(CreateInfoEvent((int)MSG_ID.WPAGENT_PROFILE_STRUCTURE_CHANGED, "Profile structure has changed"));
            }
            else
            {
                // A null Measurements list gives zero iterations. Equal counts were checked, so
                // the previous list has the same length here.
                for (int i = 0; i < (currentTelemetry.Measurements?.Count ?? 0); i++)
                {
                    var currentProfile = currentTelemetry.Measurements[i];
                    var previousProfile = previousTelemetry.Measurements[i];

                    // Each check is independent, so one profile can yield several events. For
                    // example, a changed set point and a changed alarm max give two events.
                    if (currentProfile is DataModel.Interfaces.IHasSetPoint currentSetPointProfile)
                    {
                        var previousSetPointProfile = previousProfile as DataModel.Interfaces.IHasSetPoint;

                        if (currentSetPointProfile.SetPoint != previousSetPointProfile.SetPoint)
                        {
                            infoEvents.Add(CreateInfoEvent((int)MSG_ID.WPAGENT_SET_POINT_CHANGED, FormatValueChangedText(currentProfile.ProfileId, "SetPoint", previousSetPointProfile.SetPoint, currentSetPointProfile.SetPoint)));
                        }
                    }

                    if (currentProfile is DataModel.Interfaces.IHasWarnLimit currentWarnLimitProfile)
                    {
                        var previousWarnLimitProfile = previousProfile as DataModel.Interfaces.IHasWarnLimit;
                        // A limit present on only one side still counts as a change, because the
                        // null-conditional access compares null with a value; the missing side is
                        // left empty in the text.
                        if (currentWarnLimitProfile.WarnLimit?.Min != previousWarnLimitProfile.WarnLimit?.Min)
                        {
                            infoEvents.Add(CreateInfoEvent((int)MSG_ID.WPAGENT_WARN_MIN_CHANGED, FormatValueChangedText(currentProfile.ProfileId, "WarnMin", previousWarnLimitProfile.WarnLimit?.Min, currentWarnLimitProfile.WarnLimit?.Min)));
                        }
                        if (previousWarnLimitProfile.WarnLimit?.Max != currentWarnLimitProfile.WarnLimit?.Max)
                        {
                            infoEvents.Add(CreateInfoEvent((int)MSG_ID.WPAGENT_WARN_MAX_CHANGED, FormatValueChangedText(currentProfile.ProfileId, "WarnMax", previousWarnLimitProfile.WarnLimit?.Max, currentWarnLimitProfile.WarnLimit?.Max)));
                        }
                    }

                    if (currentProfile is DataModel.Interfaces.IHasAlarmLimit currentAlarmLimitProfile)
                    {
                        var previousAlarmLimitProfile = previousProfile as DataModel.Interfaces.IHasAlarmLimit;

                        if (currentAlarmLimitProfile.AlarmLimit?.Min != previousAlarmLimitProfile.AlarmLimit?.Min)
                        {
                            infoEvents.Add(CreateInfoEvent((int)MSG_ID.WPAGENT_ALARM_MIN_CHANGED, FormatValueChangedText(currentProfile.ProfileId, "AlarmMin", previousAlarmLimitProfile.AlarmLimit?.Min, currentAlarmLimitProfile.AlarmLimit?.Min)));
                        }
                        if (previousAlarmLimitProfile.AlarmLimit?.Max != currentAlarmLimitProfile.AlarmLimit?.Max)
                        {
                            infoEvents.Add(CreateInfoEvent((int)MSG_ID.WPAGENT_ALARM_MAX_CHANGED, FormatValueChangedText(currentProfile.ProfileId, "AlarmMax", previousAlarmLimitProfile.AlarmLimit?.Max, currentAlarmLimitProfile.AlarmLimit?.Max)));
                        }
                    }

                }
            }

            return infoEvents;
        }

        private bool IsProfileStructureChanged(TelemetryDataSet currentTelemetry, TelemetryDataSet previousTelemetry)
        {
            // Counts are compared as nullable ints, so a null list and an empty list differ. For
            // example, current null and previous empty gives null != 0, which is true and counts
            // as a structure change.
            return (currentTelemetry.Measurements?.Count != previousTelemetry.Measurements?.Count) ||
                    IsProfileIDsChanged(currentTelemetry.Measurements, previousTelemetry.Measurements);
        }

        private bool IsProfileIDsChanged(List<DataModel.Measurements.Measurement> measurements1, List<DataModel.Measurements.Measurement> measurements2)
        {
            // If measurements1 is null, the lifted comparison is false and the loop does not run.
            // It is only reached with equal counts, so indexing measurements2 stays in range.
            for (int i = 0; i < measurements1?.Count; i++)
            {
                // string.Equals is ordinal and case-sensitive, so "t1" versus "T1" counts as a
                // changed ID.
                if (!string.Equals(measurements1?[i].ProfileId, measurements2?[i].ProfileId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Example: profile "T1", previous 20, current 22.5 gives "T1 SetPoint changed 20.00 -&gt;
        /// 22.50". A missing value (a limit that appeared or went) is left empty.
        /// </summary>
        internal string FormatValueChangedText(string profileId, string valueType, double? previousValue, double? currentValue)
        {
            return string.Format(UsFormat, "{0} {1} changed {2:0.00} -> {3:0.00}", profileId, valueType, previousValue, currentValue);
        }

        private Error CreateInfoEvent(int errorId, string text)
        {
            // Every event produced here has Info severity and Gateway as its source.
            return new Error(errorId, text, Severity.Info, Source.Gateway);
        }

        private void CompleteEventAndSend(Chamber chamber, Error infoEvent)
        {
            // LastInvokedAt is set once per run through Service.Execute, so all events from one
            // run share a timestamp. The current time is used only if the service was never run
            // that way.
            infoEvent.TimestampUtc = LastInvokedAt ?? DateTime.UtcNow;
            cloudConnector.SendError(chamber, infoEvent);
            // Updated after every single send. This is what the health status reports as the last
            // transmission.
            LastDataTransmittedAt = DateTime.UtcNow;
        }

        /// <summary>
        /// Only the two-argument constructor sets InfoEvent. With it, OnExecute sends that event as
        /// given, apart from the timestamp, instead of comparing telemetry.
        /// </summary>
        internal class InfoEventServiceExecutionArgs : DeviceService.DeviceServiceExecutionArgs
        {
            public Error InfoEvent { get; set; }

            public InfoEventServiceExecutionArgs(IEnumerable<Device> deviceList) : base(deviceList)
            {
            }

            public InfoEventServiceExecutionArgs(Device device) : base(device)
            {
            }

            public InfoEventServiceExecutionArgs(Device device, Error infoEvent) : base(device)
            {
                this.InfoEvent = infoEvent;
            }
        }
    }
}
