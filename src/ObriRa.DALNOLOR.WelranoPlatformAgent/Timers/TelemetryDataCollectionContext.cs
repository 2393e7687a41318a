/*
 * Describes one telemetry collection run: data set type, planned or actual start time, and
 * interval in seconds.
 */
using System;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Timers
{
    internal class TelemetryDataCollectionContext
    {
        public TelemetryDataSetType TelemetryDataType { get; set; }
        public DateTime InvokedAt { get; set; }
        public int IntervalSeconds { get; set; }
    }
}
