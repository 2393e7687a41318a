using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils
{
    /// <summary>
    /// Helps to load the version of this assembly and check whether it has changed since the last start.
    /// </summary>
    internal class VersionUtils
    {
        private const string LAST_VERSION_FILE = "lastVersion.txt";

        /// <summary>
        /// Returns the file version of the current assembly.
        /// </summary>
        public string GetCurrentAssemblyVersion()
        {
            // This reads the file version resource of the executing assembly's file. It can be
            // null when that resource is absent.
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        /// <summary>
        /// Gets the last agent version that created a log entry.
        /// </summary>
        /// <returns>Version string or null.</returns>
        public string GetLastAgentVersionLogged()
        {
            // A missing file or blank contents both give null. Otherwise the text is returned
            // trimmed. The file path is relative to the working directory.
            string lastVersion = null;
            if (File.Exists(LAST_VERSION_FILE))
            {
                lastVersion = File.ReadAllText(LAST_VERSION_FILE).Trim();
                if (string.IsNullOrWhiteSpace(lastVersion))
                {
                    lastVersion = null;
                }
                else
                {
                    lastVersion = lastVersion.Trim();
                }
            }

            return lastVersion;
        }

        /// <summary>
        /// Writes the current agent version to a file.
        /// </summary>
        public void SetCurrentAgentVersionLogged(string currentAgentVersion)
        {
            // This overwrites the file with the text as given. Whitespace is stripped only when
            // reading it back.
            File.WriteAllText(LAST_VERSION_FILE, currentAgentVersion);
        }
    }
}
