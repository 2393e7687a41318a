namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices
{
    /// <summary>
    /// The installation (gateway) as the devices describe it.
    /// </summary>
    public class InstallationInfo
    {
        public string SerialNumber { get; set; }
        public int NumLicences { get; set; }
        public string VersionNumber { get; set; }
        /// <summary>
        /// Position i stands for chamber i+1; '1' marks a chamber in use (e.g. "101").
        /// </summary>
        public string ChamberUsageBitmask { get; set; }
    }
}
