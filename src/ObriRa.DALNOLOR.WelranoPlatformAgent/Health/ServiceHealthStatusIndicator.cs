using System;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Health
{
    /// <summary>
    /// Health of one service: when it last ran and when it last sent data to the cloud. The
    /// service is named by its type's name, so the JSON writer never meets a Type object.
    /// </summary>
    public class ServiceHealthStatusIndicator : HealthStatusIndicator
    {
        public DateTime? LastInvokedAt { get; }
        public DateTime? LastDataTransmittedAt { get; }

        public ServiceHealthStatusIndicator(Type serviceType, DateTime? lastInvokedAt, DateTime? lastDataTransmittedAt)
            : base(serviceType.Name, lastInvokedAt.HasValue ? "active" : "not invoked yet")
        {
            LastInvokedAt = lastInvokedAt;
            LastDataTransmittedAt = lastDataTransmittedAt;
        }
    }
}
