using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.Interfaces;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices
{
    /// <summary>
    /// The current values of one channel; what a channel lacks stays null.
    /// </summary>
    public class MeasurementInfo
    {
        public double? ActualValue { get; set; }
        public double? SetPoint { get; set; }
        public Limit WarnLimit { get; set; }
        public Limit AlarmLimit { get; set; }
    }
}
