namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Health
{
    /// <summary>
    /// A component that reports one health status indicator about itself.
    /// </summary>
    public interface IHealthStatusProvider
    {
        HealthStatusIndicator StatusIndicator { get; }
    }
}
