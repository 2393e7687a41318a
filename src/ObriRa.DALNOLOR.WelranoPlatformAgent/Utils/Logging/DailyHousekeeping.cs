/*
 * Deletes old log files from the "logs" directory on a timer. Start runs one pass at once on the
 * caller's thread and then starts a System.Timers.Timer that repeats every three hours, so later
 * passes run on thread-pool threads. Each pass reads the retention days from AppConfiguration
 * again, so a changed setting takes effect on the next pass. Errors are logged and never rethrown,
 * and Dispose closes the timer.
 */
using System;
using System.Linq;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.IO;
using System.IO;
using System.Timers;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging
{
    /// <summary>
    /// Tries to delete old log files.
    /// </summary>
    internal class DailyHousekeeping : IDisposable
    {
        private const string LoggingModule = "LogFileHousekeeping";
        private readonly AppConfiguration appConfiguration;
        private readonly Logger logger;
        private bool disposedValue;
        private readonly System.Timers.Timer timer = new System.Timers.Timer();

        public DailyHousekeeping(AppConfiguration appConfiguration, Logger logger)
        {
            this.appConfiguration = appConfiguration;
            this.logger = logger;

            timer.Elapsed += OnTimerElapsed;
            // Three hours in milliseconds; the timer keeps firing at this interval after Start.
            timer.Interval = TimeSpan.FromHours(3).TotalMilliseconds;
        }

        public void Start()
        {
            // The handler never reads its event arguments, so passing null is harmless here.
            OnTimerElapsed(this, null);    // Execute now
            timer.Start();
        }

        /// <summary>
        /// Deletes log files which haven't been changed for at least X days.
        /// </summary>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                var deleteAfterDays = appConfiguration.AppSettings.DeleteLogFilesAfterDays;
                logger.Log(LoggingModule, LogLevel.Debug, $"Daily housekeeping started. Will delete log files older than {deleteAfterDays} days.");
                // A setting of zero or less turns deletion off.
                if (deleteAfterDays > 0)
                {
                    // Example: with 7 days, the cutoff is midnight six days before today. Files
                    // last written on today or the six days before are kept, and older ones are
                    // deleted.
                    var lastValidFileTime = DateTime.Today.AddDays(-deleteAfterDays + 1);
                    var dir = new DirectoryInfo("logs");
                    // A missing directory, resolved against the working directory, ends the pass
                    // without logging.
                    if (!dir.Exists)
                    {
                        return;
                    }
                    // Only names matching "*_*.log" are considered. LastWriteTime is in local
                    // time, the same kind as DateTime.Today.
                    foreach (var file in dir.GetFiles("*_*.log").Where(file => file.LastWriteTime < lastValidFileTime))
                    {
                        TryDeleteFile(file);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Log(LoggingModule, ex);
            }
        }

        /// <summary>
        /// Each file gets its own try block, so one file that cannot be deleted does not stop the
        /// rest.
        /// </summary>
        private void TryDeleteFile(FileInfo fileInfo)
        {
            try
            {
                logger.Log(LoggingModule, LogLevel.Debug, $"Delete old log file {fileInfo.Name}");
                fileInfo.Delete();
            }
            catch (Exception ex)
            {
                logger.Log(LoggingModule, ex);
            }
        }

        /// <summary>
        /// disposedValue makes repeated Dispose calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    timer?.Close();
                    timer?.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
