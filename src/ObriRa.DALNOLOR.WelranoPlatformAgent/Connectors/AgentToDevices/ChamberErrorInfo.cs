namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices
{
    /// <summary>
    /// An active chamber error; Class holds a Simpati MSG_TYPE value.
    /// </summary>
    public class ChamberErrorInfo
    {
        public int Id { get; set; }
        public int Class { get; set; }
        public string Text { get; set; }
    }
}
