/*
 * Logging contract: set per-thread context properties and write leveled messages with an optional
 * context object.
 */
namespace ObriRa.DALNOLOR.Simpati.Lib.Globals.Logging
{
    public interface ILoggingProvider
    {
        void SetThreadContextProperty(string threadContextProperty, object value);
        void Log(LogLevel logLevel, string message, object context = null);
    }
}
