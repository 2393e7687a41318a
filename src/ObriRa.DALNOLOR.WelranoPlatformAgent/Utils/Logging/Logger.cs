using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging
{
    /// <summary>
    /// Agent logger which logs based on an injected ILoggingProvider.
    /// </summary>
    public class Logger
    {
        private readonly ILoggingProvider loggingProvider;
        /// <summary>
        /// This class never reads this property; level filtering happens in the provider.
        /// </summary>
        public LogLevel LogLevel { get; internal set; } = LogLevel.Debug;
        /// <summary>
        /// Log does not consult this set. It only backs ToggleLoggingOnOff and LoggingEnabled.
        /// </summary>
        private HashSet<string> disabledModules = new HashSet<string>();

        public Logger(ILoggingProvider loggingProvider)
        {
            this.loggingProvider = loggingProvider;
        }

        /// <summary>
        /// Logs the message to the ILoggingProvider for the specified LogLevel and module.
        /// </summary>
        /// <param name="module">The logging module name.</param>
        /// <param name="logLevel">The level of logging.</param>
        /// <param name="message">The message.</param>
        /// <param name="context">The contextual information of the logging.</param>
        public void Log(string module, LogLevel logLevel, string message, object context = null)
        {
            loggingProvider.Log(module, logLevel, message, context);
        }

        public void Log(string module, System.Exception exception, object context = null)
        {
            // ToString includes the stack trace and inner exceptions. The entry is always written
            // at Error level.
            Log(module, LogLevel.Error, exception.ToString(), context);
        }

        /// <summary>
        /// Logs the message to the ILoggingProvider for the specified LogLevel and module.
        /// The total message length is limited to maxChars.
        /// </summary>
        public void LogTruncated(string module, LogLevel logLevel, string message, int maxChars)
        {
            loggingProvider.LogTruncated(module, logLevel, message, maxChars);
        }

        /// <summary>
        /// The first call disables a module and the next call enables it again.
        /// </summary>
        public void ToggleLoggingOnOff(string module)
        {
            if (LoggingEnabled(module))
            {
                disabledModules.Add(module);
                return;
            }
            disabledModules.Remove(module);
        }

        public bool LoggingEnabled(string module)
        {
            // Every module is enabled until toggled. Names match case-sensitively.
            return !disabledModules.Contains(module);
        }
    }
}
