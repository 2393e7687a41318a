using System.IO;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.BugReport
{
    internal interface IBugReporter
    {
        /// <summary>
        /// Writes the diagnostic report as a zip into the stream and returns its file name.
        /// </summary>
        string CreateDiagnosticReport(Stream outputStream);
    }
}
