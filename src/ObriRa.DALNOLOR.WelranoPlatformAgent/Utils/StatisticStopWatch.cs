/*
 * Records the duration of each Start/Stop interval in milliseconds and reports minimum, maximum,
 * average, count and total over all of them.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils
{
    class StatisticStopWatch
    {
        private List<long> durations = new List<long>();
        private Stopwatch watch = new Stopwatch();

        internal void Start()
        {
            watch.Start();
        }

        internal void Stop()
        {
            watch.Stop();
            durations.Add(watch.ElapsedMilliseconds);
            // Resetting after each recording makes every interval independent.
            watch.Reset();
        }

        /// <summary>
        /// Min, Max and Average throw InvalidOperationException before the first Stop, while Count
        /// and Total return 0.
        /// </summary>
        internal long Min => durations.Min();
        internal long Max => durations.Max();
        internal double Average => durations.Average();
        public int Count => durations.Count;
        public long Total => durations.Sum();
    }
}
