using System.IO;
using System.Reflection;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils
{
    /// <summary>
    /// Various methods for the autoupdate feature.
    /// </summary>
    internal class AutoUpdateUtils
    {
        private readonly Assembly assembly;

        /// <summary>
        /// Constructs a new instance of this class.
        /// </summary>
        public AutoUpdateUtils(Assembly assembly)
        {
            this.assembly = assembly;
        }

        /// <summary>
        /// Gets the current file path of the agent assembly.
        /// </summary>
        internal string GetAssemblyFilePath()
        {
            return assembly.Location;
        }

        internal string GetRenamedAssemblyFilePath()
        {
            // Example: Agent.dll becomes Agent.dll.bak.
            return GetAssemblyFilePath() + ".bak";
        }

        /// <summary>
        /// Renames the current agent assembly.
        /// </summary>
        public void RenameAgentAssembly()
        {
            var newFilePath = GetRenamedAssemblyFilePath();
            // A leftover backup is removed first, because File.Move throws if the target exists.
            if (File.Exists(newFilePath))
            {
                File.Delete(newFilePath);
            }
            // After the move, the primary path is empty until CopyNewAgentAssembly fills it.
            File.Move(GetAssemblyFilePath(), newFilePath);
        }

        /// <summary>
        /// Copies the new agent assembly to the primary filename.
        /// </summary>
        /// <param name="fromPath">The file location of the new agent.</param>
        public void CopyNewAgentAssembly(string fromPath)
        {
            // File.Copy does not overwrite, so RenameAgentAssembly must run first or this throws.
            File.Copy(fromPath, GetAssemblyFilePath());
        }
    }
}
