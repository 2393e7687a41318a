/*
 * Reads and writes a whole config file as text. Reading a missing file yields an empty string, and
 * writing replaces the entire content.
 */
using System.IO;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.IO
{
    internal class ConfigFileProviderImpl : IConfigFileProvider
    {
        private readonly string pathToConfigFile;

        public ConfigFileProviderImpl(string pathToConfigFile)
        {
            this.pathToConfigFile = pathToConfigFile;
        }

        public string Read()
        {
            if (!File.Exists(this.pathToConfigFile))
                return "";
            
            return File.ReadAllText(this.pathToConfigFile);
        }

        public void Write(string json)
        {
            File.WriteAllText(this.pathToConfigFile, json);
        }
    }
}
