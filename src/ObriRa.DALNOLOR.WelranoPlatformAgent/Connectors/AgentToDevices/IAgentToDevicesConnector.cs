/*
 * Low-level access to one installation of chambers: installation and chamber info, operating info,
 * active errors, and per-channel profiles and measurements for six channel kinds. It also sets
 * controlled values and starts and stops chambers. OnConnectionStateChanged reports the link to
 * the installation. Callers pass 1-based chamber and channel indexes.
 */
using System;
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.Profiles;
using ObriRa.DALNOLOR.WelranoPlatformAgent.States;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices
{
    /// <summary>
    /// Raw access to the installation and its chambers. Chamber indexes and channel (profile)
    /// indexes are 1-based.
    /// </summary>
    public interface IAgentToDevicesConnector : IDisposable
    {
        /// <summary>
        /// In the SimServ implementation a handler added while connected is invoked at once with
        /// the current state.
        /// </summary>
        event EventHandler<ConnectionStateEventArgs> OnConnectionStateChanged;

        InstallationInfo GetInstallationInfo();
        ChamberInfo GetChamberInfo(int chamberIndex);
        ChamberOperatingInfo GetChamberOperatingInfo(int chamberIndex);
        /// <summary>
        /// numErrors of zero or less returns an empty list in the SimServ implementation without
        /// asking the server; otherwise the server's list is returned as is.
        /// </summary>
        List<ChamberErrorInfo> GetActiveChamberErrors(int chamberIndex, int numErrors);

        /// <summary>
        /// One profile getter per channel kind; the SimServ implementation sends them as the kinds
        /// cv, mv, sv, di, do and ct.
        /// </summary>
        ControlledValueProfile GetControlledValueProfile(int chamberIndex, int profileIndex);
        MeasuredValueProfile GetMeasuredValueProfile(int chamberIndex, int profileIndex);
        SetValueProfile GetSetValueProfile(int chamberIndex, int profileIndex);
        DigitalInputChannelProfile GetDigitalInputProfile(int chamberIndex, int profileIndex);
        DigitalOutputChannelProfile GetDigitalOutputProfile(int chamberIndex, int profileIndex);
        CounterProfile GetCounterProfile(int chamberIndex, int profileIndex);

        /// <summary>
        /// Measurements use the same kind and channel index as the matching profile getter.
        /// </summary>
        MeasurementInfo GetControlledValueMeasurement(int chamberIndex, int profileIndex);
        MeasurementInfo GetMeasuredValueMeasurement(int chamberIndex, int profileIndex);
        MeasurementInfo GetSetValueMeasurement(int chamberIndex, int profileIndex);
        MeasurementInfo GetDigitalInputMeasurement(int chamberIndex, int profileIndex);
        MeasurementInfo GetDigitalOutputMeasurement(int chamberIndex, int profileIndex);
        MeasurementInfo GetCounterMeasurement(int chamberIndex, int profileIndex);

        void SetControlledValue(int chamberIndex, int profileIndex, double value);
        /// <summary>Starts the chamber in manual mode.</summary>
        void StartChamber(int chamberIndex);
        /// <summary>
        /// Stops the chamber whatever mode it runs in.
        /// </summary>
        void StopChamber(int chamberIndex);
    }
}
