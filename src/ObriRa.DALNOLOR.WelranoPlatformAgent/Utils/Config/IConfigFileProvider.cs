namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config
{
    /// <summary>
    /// Reads and writes the whole text of one configuration file.
    /// </summary>
    public interface IConfigFileProvider
    {
        string Read();
        void Write(string json);
    }
}
