/*
 * Host and port of a network endpoint in the application settings.
 */
namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.Model
{
    public class NetworkSettings
    {
        public string Host { get; set; }
        public int Port { get; set; }
    }
}
