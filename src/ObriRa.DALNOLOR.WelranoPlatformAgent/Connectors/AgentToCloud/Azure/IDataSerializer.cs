/*
 * Builds the JSON bodies of chamber events; each call takes the registered gateway and chamber
 * that supply the tenant and hub device ids.
 */
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.RegisteredDevices;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure
{
    /// <summary>
    /// Writes the bodies of the chambers' device-to-cloud events.
    /// </summary>
    internal interface IDataSerializer
    {
        /// <summary>
        /// The chamber's data model is passed beside its registration so the body can take its
        /// timestamp from the chamber data.
        /// </summary>
        string SerializeTelemetryData(RegisteredGateway gateway, RegisteredChamber chamber, Chamber chamberData, TelemetryDataSet telemetryDataSet);
        string SerializeError(RegisteredGateway gateway, RegisteredChamber chamber, Error error);
        string SerializeModeAndState(RegisteredGateway gateway, RegisteredChamber chamber, ModeAndState modeAndState);
    }
}
