/*
 * Routes every log call through one static provider created during Logger's type initialization,
 * which also configures log4net before the first entry. Exceptions are logged at Error level with
 * their full ToString text, and thread context properties are handed straight to the provider.
 */
using System;

namespace ObriRa.DALNOLOR.Simpati.Lib.Globals.Logging
{
    public static class ThreadContextProperties
    {
        public static String IpAddressOrHostname => "IpAddressOrHostname";
    }
        

    public static class Logger
    {
        private static ILoggingProvider loggingProvider = new LoggingProviderLog4NetImpl();

        public static void Log(LogLevel logLevel, string message, object context = null) 
        {
            loggingProvider.Log(logLevel, message, context);
        }

        public static void Log(System.Exception exception, object context = null)
        {
            Log(LogLevel.Error, exception.ToString(), context);
        }

        public static void SetThreadContextProperty(string threadContextProperty, object value)
        {
            loggingProvider.SetThreadContextProperty(threadContextProperty, value);
        }
    }
}
