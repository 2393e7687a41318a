/*
 * Applies runtime logging changes to the shared logger. OnExecute checks that the arguments are
 * ConfigServiceExecutionArgs, then applies whichever of the two optional settings is set, the log
 * level first and the module toggle second. A request with both settings does both, and a request
 * with neither does nothing.
 */
using System;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices;
using ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Services
{
    internal class ConfigService : Service
    {
        /// <summary>
        /// Each property is optional, and a null value leaves that setting untouched.
        /// </summary>
        internal class ConfigServiceExecutionArgs : ServiceExecutionArgs
        {
            public LogLevel? LogLevel { get; set; }
            public string ToggleLogging { get; set; }
        }

        public ConfigService(ServiceContainer serviceContainer, Logger logger, ActiveIncidents activeIncidents, IDeviceController deviceController, IAgentToCloudConnector cloudConnector)
            : base(serviceContainer, logger, activeIncidents, deviceController, cloudConnector)
        { }

        protected override void OnExecute(ServiceExecutionArgs args)
        {
            // Any other argument type is rejected with ArgumentException rather than ignored.
            if (!(args is ConfigServiceExecutionArgs configServiceExecutionArgs))
            {
                throw new ArgumentException($"Parameter must be of type {typeof(ConfigServiceExecutionArgs)}", nameof(args));
            }

            if (configServiceExecutionArgs.LogLevel != null)
            {
                SetLogLevel(configServiceExecutionArgs.LogLevel.Value);
            }

            if (configServiceExecutionArgs.ToggleLogging != null)
            {
                ToggleLoggingOnOff(configServiceExecutionArgs.ToggleLogging);
            }
        }

        private void SetLogLevel(LogLevel requestedLogLevel)
        {            
            // The comparison is taken before the assignment. A request for the current level sets
            // it again silently, and only a real change is logged.
            bool changed = logger.LogLevel != requestedLogLevel;
            logger.LogLevel = requestedLogLevel;
            if (changed)
            {
                logger.Log("Main", LogLevel.Error, $"Changed the log level to {requestedLogLevel}.");
            }
        }

        private void ToggleLoggingOnOff(string toggleModule)
        {
            // The module string is passed through unchanged, and the logger decides how it is
            // matched.
            logger.ToggleLoggingOnOff(toggleModule);
        }

    }
}
