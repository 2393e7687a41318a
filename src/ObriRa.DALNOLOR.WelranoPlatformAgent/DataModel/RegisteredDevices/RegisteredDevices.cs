namespace ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.RegisteredDevices
{
    /// <summary>
    /// A device the cloud knows, with the id and token it connects with.
    /// </summary>
    public abstract class RegisteredDevice
    {
        public string DeviceId { get; }
        public string Token { get; }

        protected RegisteredDevice(string deviceId, string token)
        {
            DeviceId = deviceId;
            Token = token;
        }
    }

    /// <summary>
    /// Kept in gatewaysettings.json per deployment stage. GatewayDeviceId is the agent's id of the
    /// gateway ("simpati-gateway-..."), DeviceId the id the cloud gave it.
    /// </summary>
    public class RegisteredGateway : RegisteredDevice
    {
        public string GatewayDeviceId { get; }
        public string HostName { get; }
        public string TenantId { get; }

        public RegisteredGateway(string gatewayDeviceId, string deviceId, string hostName, string token, string tenantId)
            : base(deviceId, token)
        {
            GatewayDeviceId = gatewayDeviceId;
            HostName = hostName;
            TenantId = tenantId;
        }
    }

    /// <summary>
    /// Key is the chamber's serial number the cloud answered the token request for.
    /// </summary>
    public class RegisteredChamber : RegisteredDevice
    {
        public string Key { get; }

        public RegisteredChamber(string deviceId, string token, string key) : base(deviceId, token)
        {
            Key = key;
        }
    }
}
