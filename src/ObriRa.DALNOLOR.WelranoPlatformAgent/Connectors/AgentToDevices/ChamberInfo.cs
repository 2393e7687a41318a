namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices
{
    /// <summary>
    /// One chamber's description with the number of its channels of each kind and of its active
    /// errors.
    /// </summary>
    public class ChamberInfo
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public int ControllerType { get; set; }
        public int ChamberType { get; set; }
        public int ArchivingRateInSeconds { get; set; }
        public int NumErrors { get; set; }
        public int NumControllers { get; set; }
        public int NumAnalogInputs { get; set; }
        public int NumAnalogOutputs { get; set; }
        public int NumDigitalInputs { get; set; }
        public int NumDigitalOutputs { get; set; }
        public int NumCounters { get; set; }
    }
}
