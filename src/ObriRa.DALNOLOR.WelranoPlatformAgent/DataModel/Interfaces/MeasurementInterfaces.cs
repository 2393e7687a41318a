namespace ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.Interfaces
{
    /// <summary>
    /// A lower and an upper bound.
    /// </summary>
    public class Limit
    {
        public double Min { get; set; }
        public double Max { get; set; }
    }

    public interface IHasActualValue
    {
        double ActualValue { get; set; }
    }

    public interface IHasSetPoint
    {
        double SetPoint { get; set; }
    }

    /// <summary>
    /// A null limit means the channel has none.
    /// </summary>
    public interface IHasWarnLimit
    {
        Limit WarnLimit { get; set; }
    }

    public interface IHasAlarmLimit
    {
        Limit AlarmLimit { get; set; }
    }
}
