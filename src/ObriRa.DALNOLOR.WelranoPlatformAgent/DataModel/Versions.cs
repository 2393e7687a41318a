/*
 * Carries the version strings of Simpati, the operating system, .NET and the agent.
 */
namespace ObriRa.DALNOLOR.WelranoPlatformAgent.DataModel
{
    public class Versions
    {
        public string SimpatiVersion { get; set; }
        public string OsVersion { get; set; }
        public string DotnetVersion { get; set; }
        public string AgentVersion { get; set; }
    }
}
