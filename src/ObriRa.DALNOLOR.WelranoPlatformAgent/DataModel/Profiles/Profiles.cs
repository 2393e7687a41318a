using ObriRa.DALNOLOR.Simpati.Lib.Globals;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.Profiles
{
    /// <summary>
    /// One channel of a chamber. Index is the 1-based channel number within its kind; UniqueId
    /// ("CV_1") tells the channels of one chamber apart.
    /// </summary>
    public abstract class Profile
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string UniqueId { get; set; }

        /// <summary>
        /// The kind's name in Simpati's PROFILETYPE, for example "CV".
        /// </summary>
        public abstract string GetTypeAcronym();
    }

    public abstract class ProfileWithUnit : Profile
    {
        public string Unit { get; set; }
        /// <summary>
        /// Number of decimal places shown.
        /// </summary>
        public int? Scale { get; set; }
    }

    public class ControlledValueProfile : ProfileWithUnit
    {
        public double? Default { get; set; }
        public double? InputMin { get; set; }
        public double? InputMax { get; set; }
        /// <summary>
        /// Ramp rates up (Incr) and down (Decr).
        /// </summary>
        public double? Incr { get; set; }
        public double? Decr { get; set; }

        public override string GetTypeAcronym() => PROFILETYPE.CV.ToString();
    }

    public class SetValueProfile : ProfileWithUnit
    {
        public double? Default { get; set; }
        public double? InputMin { get; set; }
        public double? InputMax { get; set; }

        public override string GetTypeAcronym() => PROFILETYPE.SP.ToString();
    }

    public class MeasuredValueProfile : ProfileWithUnit
    {
        public override string GetTypeAcronym() => PROFILETYPE.MV.ToString();
    }

    public class CounterProfile : ProfileWithUnit
    {
        public override string GetTypeAcronym() => PROFILETYPE.CT.ToString();
    }

    public class DigitalInputChannelProfile : Profile
    {
        public override string GetTypeAcronym() => PROFILETYPE.DCIN.ToString();
    }

    public class DigitalOutputChannelProfile : Profile
    {
        public override string GetTypeAcronym() => PROFILETYPE.DCOUT.ToString();
    }
}
