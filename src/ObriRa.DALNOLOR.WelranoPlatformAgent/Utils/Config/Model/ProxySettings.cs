/*
 * Proxy endpoint with an on/off switch, a user name and a password.
 */
namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Config.Model
{
    public class ProxySettings : NetworkSettings
    {
        public bool UseProxy { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
