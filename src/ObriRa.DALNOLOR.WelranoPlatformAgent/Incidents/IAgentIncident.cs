using System;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents
{
    /// <summary>
    /// Something the agent reports in its health summary until it is removed again.
    /// </summary>
    public interface IAgentIncident
    {
        AgentIncidentKey Key { get; }
        string Text { get; }
        AgentIncidentLevel Level { get; }
        DateTime OccurrenceTimeUtc { get; }
        /// <summary>
        /// The time of the last reminder written to the log; null until the first one.
        /// </summary>
        DateTime? LastTimeLoggedUtc { get; set; }
    }
}
