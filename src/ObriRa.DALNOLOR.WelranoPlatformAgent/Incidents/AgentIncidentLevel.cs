/*
 * Ranks incidents by severity; the health summary lists each level separately.
 */
namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents
{
    public enum AgentIncidentLevel
    {
        Info,
        Warning,
        Error
    }
}
