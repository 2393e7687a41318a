using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel.Measurements;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel
{
    public enum TelemetryDataSetType
    {
        /// <summary>
        /// Sent per chamber at its archiving rate.
        /// </summary>
        Recording,
        /// <summary>
        /// Sent at TelemetryHotDataIntervalSeconds.
        /// </summary>
        Monitoring
    }

    public class TelemetryDataSet
    {
        public TelemetryDataSetType Type { get; set; }
        public List<Measurement> Measurements { get; set; } = new List<Measurement>();
    }
}
