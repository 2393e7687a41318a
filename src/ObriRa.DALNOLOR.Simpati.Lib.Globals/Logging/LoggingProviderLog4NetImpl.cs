/*
 * Sends entries to log4net, configured from log4net.config and reconfigured whenever that file
 * changes. Each entry goes to a logger named after the method that called the Logger facade, and a
 * context object becomes a second entry at the same level.
 */
using log4net;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace ObriRa.DALNOLOR.Simpati.Lib.Globals.Logging
{
    internal class LoggingProviderLog4NetImpl : LoggingProviderBase
    {
        public LoggingProviderLog4NetImpl()
        {
            // The relative path resolves against the process's current directory, not the
            // application folder.
            log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo("log4net.config"));
        }

        public override void SetThreadContextProperty(string threadContextProperty, object value)
        {
            log4net.ThreadContext.Properties[threadContextProperty] = value;
        }

        public override void Log(LogLevel logLevel, string message, object context = null)
        {
            var entryAssembly = Assembly.GetEntryAssembly();
            // Frame 0 is this method and frame 1 is Logger.Log, so frame 2 is its caller; a call
            // through Logger.Log(Exception) adds a frame, which makes frame 2 that overload.
            var logger = LogManager.GetLogger(entryAssembly, GetFullyQualifiedMethodName(new StackTrace().GetFrame(2).GetMethod()));

            LogIfEnabled(logger, logLevel, message);

            if (context != null)
            {
                LogIfEnabled(logger, logLevel, GetContextString(context));
            }
        }

        private void LogIfEnabled(ILog logger, LogLevel logLevel, string message)
        {
            switch (logLevel)
            {
                // Off, and any value without a case, writes nothing.
                case LogLevel.Off:
                    break;
                case LogLevel.Debug:
                    if (logger.IsDebugEnabled) logger.Debug(message);
                    break;
                case LogLevel.Info:
                    if (logger.IsInfoEnabled) logger.Info(message);
                    break;
                case LogLevel.Warn:
                    if (logger.IsWarnEnabled) logger.Warn(message);
                    break;
                case LogLevel.Error:
                    if (logger.IsErrorEnabled) logger.Error(message);
                    break;
                case LogLevel.Fatal:
                    if (logger.IsFatalEnabled) logger.Fatal(message);
                    break;
            }
        }
    }
}
