using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Health
{
    /// <summary>
    /// The agent's overall health: "Error", "Warning" or "OK" as value, after the worst active
    /// incident, with the active incidents per level, latest first.
    /// </summary>
    public class AgentHealthSummaryIndicator : HealthStatusIndicator
    {
        public AgentHealthSummary HealthSummary { get; }

        public AgentHealthSummaryIndicator(AgentHealthSummary healthSummary)
            : base("Agent Health Summary", healthSummary.State)
        {
            HealthSummary = healthSummary;
        }
    }

    /// <summary>
    /// The lists are typed by the incident interface, so only its members reach the JSON output.
    /// </summary>
    public class AgentHealthSummary
    {
        public List<IAgentIncident> ErrorIncidentsByLatest { get; set; } = new List<IAgentIncident>();
        public List<IAgentIncident> WarningIncidentsByLatest { get; set; } = new List<IAgentIncident>();
        public List<IAgentIncident> InfoIncidentsByLatest { get; set; } = new List<IAgentIncident>();

        public string State => ErrorIncidentsByLatest.Count > 0 ? "Error" : WarningIncidentsByLatest.Count > 0 ? "Warning" : "OK";
    }
}
