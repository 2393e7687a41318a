namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging
{
    public interface ILoggingProvider
    {
        void Log(string module, LogLevel logLevel, string message, object context = null);

        /// <summary>
        /// Logs the message cut to at most maxChars characters.
        /// </summary>
        void LogTruncated(string module, LogLevel logLevel, string message, int maxChars);
    }
}
