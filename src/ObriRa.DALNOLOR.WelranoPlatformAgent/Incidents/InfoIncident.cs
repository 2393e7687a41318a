/*
 * An informational incident keyed by its code alone, with no parameter to tell two apart.
 */
namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents
{
    public class InfoIncident : AgentIncident
    {
        public InfoIncident(AgentIncidentCode code, string text)
            : base(new AgentIncidentKey(code), text, AgentIncidentLevel.Info)
        {
        }
    }
}
