/*
 * Sends log calls to log4net. The static constructor runs once and creates a repository tied to
 * the entry assembly. It configures that repository from "log4net.config" and keeps watching the
 * file, so edits take effect while running. Each call fetches a logger named after the module and
 * writes only if its level is enabled, and any context goes out as a second entry at the same
 * level.
 */
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using log4net;
using log4net.Config;
using log4net.Repository.Hierarchy;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging
{
    /// <summary>
    /// ILoggingProvider implementation based on log4net.
    /// </summary>
    class LoggingProviderLog4NetImpl : LoggingProviderBase
    {
        static LoggingProviderLog4NetImpl()
        {
            // The repository is keyed by the entry assembly, and every GetLogger call below passes
            // that same assembly so it reaches this repository.
            var repository = LogManager.CreateRepository(Assembly.GetEntryAssembly(), typeof(Hierarchy));
            XmlConfigurator.ConfigureAndWatch(repository, new FileInfo("log4net.config"));
        }

        public override void Log(string module, LogLevel logLevel, string message, object context = null)
        {
            var logger = LogManager.GetLogger(Assembly.GetEntryAssembly(), module);
            LogIfEnabled(logger, logLevel, message);

            if (context != null)
            {
                LogIfEnabled(logger, logLevel, GetContextString(context));
            }
        }

        public override void LogTruncated(string module, LogLevel logLevel, string message, int maxChars)
        {
            var logger = LogManager.GetLogger(Assembly.GetEntryAssembly(), module);
            // Checking the level first skips the truncation work when that level is disabled.
            if (IsEnabled(logger, logLevel))
            {
                LogIfEnabled(logger, logLevel, TruncateMessage(message, maxChars));
            }
        }

        internal void LogIfEnabled(log4net.ILog logger, LogLevel logLevel, string message)
        {
            // Only Error, Info and Debug are mapped, so any other LogLevel value writes nothing.
            switch (logLevel)
            {
                case LogLevel.Error:
                    if (logger.IsErrorEnabled) logger.Error(message);
                    break;
                case LogLevel.Info:
                    if (logger.IsInfoEnabled) logger.Info(message);
                    break;
                case LogLevel.Debug:
                    if (logger.IsDebugEnabled) logger.Debug(message);
                    break;
            }
        }

        private bool IsEnabled(log4net.ILog logger, LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Error:
                    return logger.IsErrorEnabled;
                case LogLevel.Info:
                    return logger.IsInfoEnabled;
                case LogLevel.Debug:
                    return logger.IsDebugEnabled;
            }

            // Any level not mapped above counts as disabled.
            return false;
        }
    }
}
