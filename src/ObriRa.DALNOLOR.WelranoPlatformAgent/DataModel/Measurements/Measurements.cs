/*
 * Defines the readings taken per profile. Each reading type implements only the interfaces for the
 * values it carries. Controlled values have an actual value, a set point and both limits, and
 * measured values have the same without the set point. Set values carry only a set point, while
 * digital inputs, digital outputs and counters carry only an actual value. Code can therefore read
 * any of them through IHasActualValue, IHasSetPoint and the limit interfaces without knowing the
 * concrete type.
 */
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.Interfaces;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.Measurements
{
    /// <summary>
    /// One reading of a chamber profile; ProfileId is the profile's UniqueId.
    /// </summary>
    public abstract class Measurement
    {
        public string ProfileId { get; set; }
    }

    public class ControlledValueMeasurement : Measurement, IHasActualValue, IHasSetPoint, IHasWarnLimit, IHasAlarmLimit
    {
        public double ActualValue { get; set; }
        public double SetPoint { get; set; }
        public Limit WarnLimit { get; set; }
        public Limit AlarmLimit { get; set; }
    }

    public class MeasuredValueMeasurement : Measurement, IHasActualValue, IHasWarnLimit, IHasAlarmLimit
    {
        public double ActualValue { get; set; }
        public Limit WarnLimit { get; set; }
        public Limit AlarmLimit { get; set; }
    }

    public class SetValueMeasurement : Measurement, IHasSetPoint
    {
        public double SetPoint { get; set; }
    }

    public class DigitalInputMeasurement : Measurement, IHasActualValue
    {
        /// <summary>
        /// Digital states are held as double like every other actual value, which lets them share
        /// IHasActualValue with the analog readings.
        /// </summary>
        public double ActualValue { get; set; }
    }

    public class DigitalOutputMeasurement : Measurement, IHasActualValue
    {
        public double ActualValue { get; set; }
    }

    public class CounterMeasurement : Measurement, IHasActualValue
    {
        public double ActualValue { get; set; }
    }
}
