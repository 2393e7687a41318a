/*
 * The agent-level view of the gateway and its chambers: reading the data model and telemetry, and
 * starting, stopping and setting values on chambers. GatewayReady with its change event tells
 * whether the gateway can be used at all.
 */
using System;
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices
{
    /// <summary>
    /// The agent's view of the gateway and its chambers: data model reads and chamber operations.
    /// </summary>
    public interface IDeviceController : IDisposable
    {
        bool GatewayReady { get; }
        event EventHandler<bool> GatewayReadyChanged;

        Gateway GetGateway();
        List<Chamber> GetChambers();
        List<Device> GetAllDevices();
        List<Chamber> GetChambersSlim();
        Chamber GetChamber(ChamberSerialNumber serialNumber);
        /// <summary>
        /// Chambers can be found either by serial number, which stays with the chamber, or by its
        /// index on the gateway.
        /// </summary>
        Chamber GetChamber(int index);
        TelemetryDataSet GetTelemetryDataSet(Chamber chamber);
        ChamberOperatingInfo GetChamberOperatingInfo(int chamberIndex);

        void StartChamber(int index);
        bool IsChamberStarted(int index);
        void StopChamber(int index);
        bool IsChamberStopped(int index);
        void SetControlledValue(int chamberIndex, int profileIndex, double value);
    }
}
