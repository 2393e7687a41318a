/*
 * Warnings raised when a chamber cannot be used as found. Its controller type may be unsupported,
 * its serial number may be unusable, or it may repeat another chamber's serial number. The last
 * two name both the original serial and the substitute now in use.
 */
namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents.Warnings
{
    /// <summary>
    /// The chamber warnings are keyed by chamber index, so each chamber has at most one of a kind.
    /// </summary>
    public class ChamberNotSupportedWarning : AgentIncident
    {
        public ChamberNotSupportedWarning(int controllerType, int chamberIndex)
            : base(new AgentIncidentKey(AgentIncidentCode.CHAMBER_NOT_SUPPORTED, chamberIndex.ToString()),
                  $"Chamber {chamberIndex} is not supported: its controller type {controllerType} is not in SupportedControllerTypes.",
                  AgentIncidentLevel.Warning)
        {
        }
    }

    public class ChamberSerialNotSupportedWarning : AgentIncident
    {
        public ChamberSerialNotSupportedWarning(int chamberIndex, string serialNumber, string usedSerialNumber)
            : base(new AgentIncidentKey(AgentIncidentCode.CHAMBER_SERIAL_NOT_SUPPORTED, chamberIndex.ToString()),
                  $"The serial number '{serialNumber}' of chamber {chamberIndex} cannot be used; '{usedSerialNumber}' is used instead.",
                  AgentIncidentLevel.Warning)
        {
        }
    }

    public class ChamberSerialConflictWarning : AgentIncident
    {
        public ChamberSerialConflictWarning(int chamberIndex, string serialNumber, string usedSerialNumber)
            : base(new AgentIncidentKey(AgentIncidentCode.CHAMBER_SERIAL_CONFLICT, chamberIndex.ToString()),
                  $"Chamber {chamberIndex} has the serial number '{serialNumber}' of another chamber; '{usedSerialNumber}' is used instead.",
                  AgentIncidentLevel.Warning)
        {
        }
    }
}
