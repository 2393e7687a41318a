/*
 * Turns what a device connector reports into the agent's own model: it reads installation,
 * chamber, profile, error and measurement data from the connector and builds Gateway, Chamber,
 * Profile and Measurement objects from them. Chambers are found through the installation's usage
 * bitmask, which yields 1-based indexes that every later connector call takes back. While building
 * the full chamber list it filters by the configured controller types, settles serial number
 * conflicts and refreshes three kinds of active incidents. It also tracks gateway readiness from
 * the connector's connection events and passes start, stop and set-value commands on to the
 * connector.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using ObriRa.DALNOLOR.Simpati.Lib.Globals;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Constants;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.Interfaces;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.Measurements;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.Profiles;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents.Warnings;
using ObriRa.DALNOLOR.WelranoPlatformAgent.States;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.IO;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices
{
    public class DeviceControllerImpl : IDeviceController, IDisposable
    {
        /// <summary>
        /// Stays false until the connector reports a state change, and is also never set when the
        /// object is built with a null connector, since no subscription is made then.
        /// </summary>
        public virtual bool GatewayReady { get; private set; }
        public event EventHandler<bool> GatewayReadyChanged;

        private readonly AppConfiguration appConfiguration;
        private readonly HardwareIdFactory hardwareIdFactory;
        private readonly ActiveIncidents activeIncidents;

        protected readonly Logger logger;
        /// <summary>
        /// Single connector that every read and command goes through; this object subscribes to its
        /// connection events and disposes it in Dispose.
        /// </summary>
        private readonly IAgentToDevicesConnector connector;

        /// <summary>
        /// A null connector is accepted here and only skips the event subscription; every other
        /// public method still calls the connector directly.
        /// </summary>
        internal DeviceControllerImpl(IAgentToDevicesConnector connector, AppConfiguration appConfiguration, HardwareIdFactory hardwareIdFactory,
            Logger logger, ActiveIncidents activeIncidents)
        {
            this.appConfiguration = appConfiguration;
            this.hardwareIdFactory = hardwareIdFactory;
            this.logger = logger;
            this.activeIncidents = activeIncidents;

            this.connector = connector;
            if (connector != null)
            {
                this.connector.OnConnectionStateChanged += Connector_OnConnectionStateChanged;
            }
        }

        /// <summary>
        /// GatewayReady is updated before GatewayReadyChanged is raised, so handlers that read the
        /// property see the new value. The disconnected incident is only removed on Connected; any
        /// other state leaves the incident list untouched.
        /// </summary>
        private void Connector_OnConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            this.GatewayReady = (e.ConnectionState == States.ConnectionState.Connected);
            if (this.GatewayReady)
            {
                activeIncidents.RemoveIncidentAndLog(new AgentIncidentKey(AgentIncidentCode.SIMPATI_IS_DISCONNECTED));
            }
            this.GatewayReadyChanged?.Invoke(this, this.GatewayReady);
        }

        public virtual Gateway GetGateway()
        {
            var installationInfo = connector.GetInstallationInfo();
            // Counts every '1' in the bitmask, so chambers that GetChambers later rejects as
            // unsupported are still included in this count.
            var numChambers = GetChamberIndexes(installationInfo.ChamberUsageBitmask).Count;
            var versions = new Versions
            {
                SimpatiVersion = installationInfo.VersionNumber.ToString(),
                OsVersion = TryGetOsVersion(),
                DotnetVersion = TryGetDotnetVersion(),
                AgentVersion = TryGetAssemblyVersion()
            };
            return new Gateway(GetGatewaySerialNumber(installationInfo), numChambers, installationInfo.NumLicences, versions);
        }

        /// <summary>
        /// Calls the hardware id factory on each use, so GetChambers gets a fresh hardware id for
        /// every supported chamber.
        /// </summary>
        private GatewaySerialNumber GetGatewaySerialNumber(InstallationInfo installationInfo)
        {
            var hardwareId = hardwareIdFactory.Get();
            return new GatewaySerialNumber(installationInfo.SerialNumber, hardwareId);
        }

        /// <summary>
        /// This and the two version helpers below log any exception under "Main" and return an
        /// empty string, so a failed lookup never stops GetGateway.
        /// </summary>
        private string TryGetOsVersion()
        {
            try
            {
                return Environment.OSVersion.ToString();
            }
            catch (Exception e)
            {
                logger.Log("Main", e);
                return "";
            }
        }

        private string TryGetDotnetVersion()
        {
            try
            {
                return Environment.Version.ToString();
            }
            catch (Exception e)
            {
                logger.Log("Main", e);
                return "";
            }
        }

        private string TryGetAssemblyVersion()
        {
            try
            {
                return System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
            catch (Exception e)
            {
                logger.Log("Main", e);
                return "";
            }
        }

        /// <summary>
        /// Rebuilds the list from the connector on every call. A chamber is kept only if its
        /// controller type is supported. The first chamber to claim a serial keeps it, and each
        /// later chamber with the same serial is given a fallback serial built from the gateway
        /// serial and its index. For example, if chambers 1 and 3 report the same serial, chamber 3
        /// is reassigned and a conflict warning is recorded.
        /// </summary>
        public virtual List<Chamber> GetChambers()
        {
            var chambers = new List<Chamber>();
            var warningChamberNotSupported = new List<IAgentIncident>();
            var warningChamberSerialNotSupported = new List<IAgentIncident>();
            var warningChamberSerialConflict = new List<IAgentIncident>();
            var chamberSerials = new HashSet<string>();

            var installationInfo = connector.GetInstallationInfo();

            foreach (var chamberIndex in GetChamberIndexes(installationInfo.ChamberUsageBitmask))
            {
                var info = connector.GetChamberInfo(chamberIndex);
                if (IsChamberSupported(info))
                {
                    var gatewaySerialNumber = GetGatewaySerialNumber(installationInfo);
                    var chamberOperatingInfo = connector.GetChamberOperatingInfo(chamberIndex);
                    var chamber = CreateChamber(gatewaySerialNumber, info, chamberOperatingInfo, connector);
                    // A serial that already needed a fallback is not checked for conflicts against
                    // the set, but it is still added to it on the next step.
                    if (chamber.SerialNumber.FallbackUsed)
                    {
                        warningChamberSerialNotSupported.Add(new ChamberSerialNotSupportedWarning(chamberIndex, info.SerialNumber, chamber.SerialNumber.Value));
                    }
                    else if (chamberSerials.Contains(chamber.SerialNumber.Value))
                    {
                        chamber.SerialNumber = ChamberSerialNumber.CreateFallback(gatewaySerialNumber, chamberIndex);
                        warningChamberSerialConflict.Add(new ChamberSerialConflictWarning(chamberIndex, info.SerialNumber, chamber.SerialNumber.Value));
                    }
                    // Fallback serials are added as well, so any later chamber whose reported
                    // serial equals one of them is also treated as a conflict.
                    chamberSerials.Add(chamber.SerialNumber.Value);
                    chambers.Add(chamber);
                }
                else
                {
                    warningChamberNotSupported.Add(new ChamberNotSupportedWarning(info.ControllerType, chamberIndex));
                }
            }
            // Each of the three incident codes is updated on every call, even with an empty list,
            // so the active incidents follow the latest scan.
            activeIncidents.Update(AgentIncidentCode.CHAMBER_NOT_SUPPORTED, warningChamberNotSupported);
            activeIncidents.Update(AgentIncidentCode.CHAMBER_SERIAL_NOT_SUPPORTED, warningChamberSerialNotSupported);
            activeIncidents.Update(AgentIncidentCode.CHAMBER_SERIAL_CONFLICT, warningChamberSerialConflict);

            return chambers;
        }

        /// <summary>
        /// The gateway is always the first element, followed by the supported chambers in bitmask
        /// order.
        /// </summary>
        public List<Device> GetAllDevices()
        {
            var devices = new List<Device> { GetGateway() };
            devices.AddRange(GetChambers());
            return devices;
        }

        /// <summary>
        /// Lighter version of GetChambers that fills only index, errors and archiving rate. It
        /// skips the supported-type filter, serial handling, profiles and incident updates, so it
        /// can return chambers that GetChambers leaves out.
        /// </summary>
        public virtual List<Chamber> GetChambersSlim()
        {
            var chambers = new List<Chamber>();
            var installationInfo = connector.GetInstallationInfo();

            foreach (var chamberIndex in GetChamberIndexes(installationInfo.ChamberUsageBitmask))
            {
                var info = connector.GetChamberInfo(chamberIndex);
                var chamber = new Chamber
                {
                    Index = info.Index,
                    Errors = CreateErrors(info.Index, info.NumErrors, connector),
                    ArchivingRateInSeconds = info.ArchivingRateInSeconds
                };
                chambers.Add(chamber);
            }
            return chambers;
        }

        /// <summary>
        /// Only the argument is trimmed before the compare; a match is searched in a fresh
        /// GetChambers result, which also refreshes incidents, and null comes back when no chamber
        /// matches.
        /// </summary>
        public virtual Chamber GetChamber(ChamberSerialNumber serialNumber)
        {
            ExceptionUtils.VerifyNotNull(serialNumber, "serialNumber");
            var normSerialNumber = serialNumber.Value.Trim();
            return GetChambers().Find(chamber => chamber.SerialNumber.Value == normSerialNumber);
        }

        /// <summary>
        /// Like the serial lookup, this rebuilds the full chamber list and returns null when no
        /// supported chamber has the index.
        /// </summary>
        public virtual Chamber GetChamber(int chamberIndex)
        {
            return GetChambers().Find(chamber => chamber.Index == chamberIndex);
        }

        internal Chamber CreateChamber(GatewaySerialNumber gatewaySerialNumber, ChamberInfo chamberInfo, ChamberOperatingInfo chamberOperatingInfo, IAgentToDevicesConnector connector)
        {
            return new Chamber
            {
                Index = chamberInfo.Index,
                Name = chamberInfo.Name?.Trim() ?? "",
                SerialNumber = ChamberSerialNumber.Create(chamberInfo.ControllerType, gatewaySerialNumber, chamberInfo.SerialNumber, chamberInfo.Index),
                GatewaySerialNumber = gatewaySerialNumber,
                ControllerType = chamberInfo.ControllerType,
                ChamberType = chamberInfo.ChamberType,
                ChamberTypeName = GetChamberTypeName(chamberInfo.ChamberType),
                Profiles = CreateProfiles(chamberInfo, connector),
                Errors = CreateErrors(chamberInfo.Index, chamberInfo.NumErrors, connector),
                Connected = IsChamberConnected(chamberOperatingInfo.OperatingState),
                ArchivingRateInSeconds = chamberInfo.ArchivingRateInSeconds
            };
        }

        /// <summary>
        /// Profile channels are numbered from 1 up to the count the chamber reports. They are
        /// appended in a fixed order: controlled, measured, set value, digital input, digital
        /// output, counter. For example, a chamber with 2 controllers and 1 analog input yields
        /// three profiles, in the order controlled 1, controlled 2, measured 1.
        /// </summary>
        private List<Profile> CreateProfiles(ChamberInfo chamberInfo, IAgentToDevicesConnector connector)
        {
            var profiles = new List<Profile>();

            for (var i = 1; i <= chamberInfo.NumControllers; i++)
            {
                var profileToBeAdded = connector.GetControlledValueProfile(chamberInfo.Index, i);
                CompleteAndAddProfile(profiles, profileToBeAdded);
            }

            for (var i = 1; i <= chamberInfo.NumAnalogInputs; i++)
            {
                var profileToBeAdded = connector.GetMeasuredValueProfile(chamberInfo.Index, i);
                CompleteAndAddProfile(profiles, profileToBeAdded);
            }

            for (var i = 1; i <= chamberInfo.NumAnalogOutputs; i++)
            {
                var profileToBeAdded = connector.GetSetValueProfile(chamberInfo.Index, i);
                CompleteAndAddProfile(profiles, profileToBeAdded);
            }

            for (var i = 1; i <= chamberInfo.NumDigitalInputs; i++)
            {
                var profileToBeAdded = connector.GetDigitalInputProfile(chamberInfo.Index, i);
                CompleteAndAddProfile(profiles, profileToBeAdded);
            }

            for (var i = 1; i <= chamberInfo.NumDigitalOutputs; i++)
            {
                var profileToBeAdded = connector.GetDigitalOutputProfile(chamberInfo.Index, i);
                CompleteAndAddProfile(profiles, profileToBeAdded);
            }

            for (var i = 1; i <= chamberInfo.NumCounters; i++)
            {
                var profileToBeAdded = connector.GetCounterProfile(chamberInfo.Index, i);
                CompleteAndAddProfile(profiles, profileToBeAdded);
            }

            return profiles;
        }

        private void CompleteAndAddProfile(List<Profile> profilesExisting, Profile profileToBeAdded)
        {
            // Throws for an index of zero or less, which aborts the whole chamber build.
            profileToBeAdded.UniqueId = GetUniqueProfileId(profileToBeAdded);
            profileToBeAdded.Name = profileToBeAdded.Name?.Trim() ?? "";
            if (profileToBeAdded is ProfileWithUnit profileWithUnit)
            {
                profileWithUnit.Unit = profileWithUnit.Unit?.Trim() ?? "";
            }
            profilesExisting.Add(profileToBeAdded);
        }

        /// <summary>
        /// Combines the type acronym and the index, so a profile of index 3 becomes
        /// "&lt;acronym&gt;_3". Profiles of different types may share an index, because the acronym
        /// keeps their ids apart.
        /// </summary>
        internal string GetUniqueProfileId(Profile profile)
        {
            if (profile.Index <= 0)
            {
                throw new ArgumentOutOfRangeException("Index", "Index must be > 0 !");
            }
            return profile.GetTypeAcronym() + "_" + profile.Index;
        }

        /// <summary>
        /// An empty configured list means every controller type is supported.
        /// </summary>
        internal bool IsChamberSupported(ChamberInfo chamberInfo)
        {
            var supportedControllerTypes = appConfiguration.AppSettings.SupportedControllerTypes;
            return supportedControllerTypes.Count == 0 || supportedControllerTypes.Contains(chamberInfo.ControllerType);
        }

        /// <summary>
        /// Each of these start and stop calls builds a new ChamberOperation for the index, so no
        /// operation state is kept between calls.
        /// </summary>
        public virtual void StartChamber(int index)
        {
            var chamberOperation = CreateChamberOperation(index, connector);
            chamberOperation.StartManual();
        }

        public virtual bool IsChamberStarted(int index)
        {
            var chamberOperation = CreateChamberOperation(index, connector);
            return chamberOperation.IsChamberStarted();
        }

        public virtual void StopChamber(int index)
        {
            var chamberOperation = CreateChamberOperation(index, connector);
            chamberOperation.StopManual();
        }

        public virtual bool IsChamberStopped(int index)
        {
            var chamberOperation = CreateChamberOperation(index, connector);
            return chamberOperation.IsChamberStopped();
        }

        public virtual void SetControlledValue(int chamberIndex, int profileIndex, double value)
        {
            connector.SetControlledValue(chamberIndex, profileIndex, value);
        }

        /// <summary>
        /// Gives one measurement per profile, in profile order, by matching the profile's runtime
        /// type to the connector reader for that type. Profiles of any other type are skipped
        /// without a measurement.
        /// </summary>
        public virtual TelemetryDataSet GetTelemetryDataSet(Chamber chamber)
        {
            var dataSet = new TelemetryDataSet();

            foreach (Profile profile in chamber.Profiles)
            {
                MeasurementInfo measurementInfo;
                Measurement measurement;
                if (profile is ControlledValueProfile)
                {
                    measurementInfo = GetControlledValueMeasurement(chamber, profile);
                    measurement = new ControlledValueMeasurement();
                }
                else if (profile is MeasuredValueProfile)
                {
                    measurementInfo = GetMeasuredValueMeasurement(chamber, profile);
                    measurement = new MeasuredValueMeasurement();
                }
                else if (profile is SetValueProfile)
                {
                    measurementInfo = GetSetValueMeasurement(chamber, profile);
                    measurement = new SetValueMeasurement();
                }
                else if (profile is DigitalInputChannelProfile)
                {
                    measurementInfo = GetDigitalInputMeasurement(chamber, profile);
                    measurement = new DigitalInputMeasurement();
                }
                else if (profile is DigitalOutputChannelProfile)
                {
                    measurementInfo = GetDigitalOutputMeasurement(chamber, profile);
                    measurement = new DigitalOutputMeasurement();
                }
                else if (profile is CounterProfile)
                {
                    measurementInfo = GetCounterMeasurement(chamber, profile);
                    measurement = new CounterMeasurement();
                }
                else
                {
                    continue;
                }
                
                measurement = CompleteMeasurement(measurement, measurementInfo, profile);
                dataSet.Measurements.Add(measurement);
            }
            return dataSet;
        }

        /// <summary>
        /// These protected virtual readers each pass the chamber and profile indexes to the
        /// matching connector call, and a subclass can override them to supply measurements another
        /// way.
        /// </summary>
        protected virtual MeasurementInfo GetControlledValueMeasurement(Chamber chamber, Profile profile)
        {
            return connector.GetControlledValueMeasurement(chamber.Index, profile.Index);
        }

        protected virtual MeasurementInfo GetMeasuredValueMeasurement(Chamber chamber, Profile profile)
        {
            return connector.GetMeasuredValueMeasurement(chamber.Index, profile.Index);
        }

        protected virtual MeasurementInfo GetSetValueMeasurement(Chamber chamber, Profile profile)
        {
            return connector.GetSetValueMeasurement(chamber.Index, profile.Index);
        }

        protected virtual MeasurementInfo GetDigitalInputMeasurement(Chamber chamber, Profile profile)
        {
            return connector.GetDigitalInputMeasurement(chamber.Index, profile.Index);
        }

        protected virtual MeasurementInfo GetDigitalOutputMeasurement(Chamber chamber, Profile profile)
        {
            return connector.GetDigitalOutputMeasurement(chamber.Index, profile.Index);
        }

        protected virtual MeasurementInfo GetCounterMeasurement(Chamber chamber, Profile profile)
        {
            return connector.GetCounterMeasurement(chamber.Index, profile.Index);
        }

        /// <summary>
        /// When measurementInfo is null, actual value and set point fall back to 0.0 while the warn
        /// and alarm limits stay null. Only the interfaces the measurement type implements are
        /// filled.
        /// </summary>
        private Measurement CompleteMeasurement(Measurement measurement, MeasurementInfo measurementInfo, Profile profile)
        {
            measurement.ProfileId = profile.UniqueId?.Trim() ?? "";
            if (measurement is IHasActualValue)
            {
                (measurement as IHasActualValue).ActualValue = measurementInfo?.ActualValue ?? 0.0;
            }
            if (measurement is IHasSetPoint)
            {
                (measurement as IHasSetPoint).SetPoint = measurementInfo?.SetPoint ?? 0.0;
            }
            if (measurement is IHasWarnLimit)
            {
                (measurement as IHasWarnLimit).WarnLimit = measurementInfo?.WarnLimit;
            }
            if (measurement is IHasAlarmLimit)
            {
                (measurement as IHasAlarmLimit).AlarmLimit = measurementInfo?.AlarmLimit;
            }
            return measurement;
        }

        /// <summary>
        /// Error ids below 50000 are given the Controller source and all others the Agent source.
        /// Null texts become empty strings. Because the result is a set, any duplicate entries
        /// collapse according to Error's equality.
        /// </summary>
        private HashSet<Error> CreateErrors(int chamberIndex, int numErrors, IAgentToDevicesConnector connector)
        {
            var errors = new HashSet<Error>();
            var errorInfos = connector.GetActiveChamberErrors(chamberIndex, numErrors);
            foreach (var errorInfo in errorInfos)
            {
                // Throws for an unmapped error class, which ends the whole chamber build.
                var severity = GetSeverityFromErrorClass(errorInfo.Class);
                var source = errorInfo.Id < 50000 ? Source.Controller : Source.Agent;
                var error = new Error(errorInfo.Id, (errorInfo.Text ?? "").Trim(), severity, source);
                errors.Add(error);
            }
            return errors;
        }

        public virtual ChamberOperatingInfo GetChamberOperatingInfo(int chamberIndex)
        {
            return connector.GetChamberOperatingInfo(chamberIndex);
        }

        private ChamberOperation CreateChamberOperation(int chamberIndex, IAgentToDevicesConnector connector)
        {
            return new ChamberOperation(chamberIndex, connector);
        }

        /// <summary>
        /// Position i in the string is chamber i + 1, and only the character '1' counts as in use.
        /// For example, "0101" yields [2, 4]. A null or empty mask yields an empty list.
        /// </summary>
        internal List<int> GetChamberIndexes(string chamberBitmask)
        {
            var chamberIndexes = new List<int>();
            if (!string.IsNullOrEmpty(chamberBitmask))
            {
                for (var i = 0; i < chamberBitmask.Length; i++)
                {
                    if (chamberBitmask[i] == '1')
                    {
                        chamberIndexes.Add(i + 1);
                    }
                }
            }
            return chamberIndexes;
        }

        /// <summary>
        /// Bit test against the CONNECTED flag; other flags set at the same time do not change the
        /// result.
        /// </summary>
        internal bool IsChamberConnected(ChamberOperationStates operatingState)
        {
            return (operatingState & ChamberOperationStates.CONNECTED) > 0;
        }

        /// <summary>
        /// Any chamber type value not listed, including values outside the enum, maps to "unknown".
        /// </summary>
        internal string GetChamberTypeName(int chamberType)
        {
            switch ((CHAMBERTYPE)chamberType)
            {
                case CHAMBERTYPE.CHB_ART_TEMP:
                    return "temperature";
                case CHAMBERTYPE.CHB_ART_KLIMA:
                    return "climate";
                case CHAMBERTYPE.CHB_ART_2SCHOCK:
                    return "2-stress";
                case CHAMBERTYPE.CHB_ART_3SCHOCK:
                    return "3-stress";
                case CHAMBERTYPE.CHB_ART_BIO_LR:
                    return "bio-light-ctrl";
                case CHAMBERTYPE.CHB_ART_BIO:
                    return "bio-light-stg";
                case CHAMBERTYPE.CHB_ART_SALZ:
                    return "salt";
                case CHAMBERTYPE.CHB_ART_OFEN_LT:
                    return "oven";
                case CHAMBERTYPE.CHB_ART_DATALOGGER:
                    return "datalogger";
                case CHAMBERTYPE.CHB_ART_BALANCE:
                    return "balance";
                default:
                    return "unknown";
            }
        }

        /// <summary>
        /// Both the plain and the SIMPATI variants of alarm and warning map to the same severity.
        /// Any class not listed falls through to the exception below.
        /// </summary>
        internal Severity GetSeverityFromErrorClass(int errorClass)
        {
            try
            {
                switch ((MSG_TYPE)errorClass)
                {
                    case MSG_TYPE.ALARM:
                    case MSG_TYPE.ALARM_SIMPATI:
                        return Severity.Alarm;
                    case MSG_TYPE.WARNING:
                    case MSG_TYPE.WARNING_SIMPATI:
                        return Severity.Warning;
                    case MSG_TYPE.INFO:
                        return Severity.Info;
                }
            }
            catch { }
            throw new InvalidOperationException($"No corresponding {nameof(Severity)} value could be found for error class {errorClass}");            
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// disposedValue makes repeated calls do nothing. The connector is disposed before the
        /// handler is removed, and only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (connector != null)
                    {
                        connector.Dispose();
                        connector.OnConnectionStateChanged -= Connector_OnConnectionStateChanged;
                    }
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
