/*
 * Log severities numbered from Off (0) up to Debug (5).
 */
namespace ObriRa.DALNOLOR.Simpati.Lib.Globals.Logging
{
    public enum LogLevel {
        Off = 0,
        Fatal = 1,
        Error = 2,
        Warn = 3,
        Info = 4,
        Debug = 5
    }
}
