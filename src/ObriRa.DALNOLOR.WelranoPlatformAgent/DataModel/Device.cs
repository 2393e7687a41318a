namespace ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel
{
    /// <summary>
    /// A gateway or a chamber; the device id is its identity in the cloud.
    /// </summary>
    public abstract class Device
    {
        public abstract string DeviceId { get; }
    }
}
