using System;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents
{
    /// <summary>
    /// An incident that is not an exception: an info step or a warning.
    /// </summary>
    public abstract class AgentIncident : IAgentIncident
    {
        public AgentIncidentKey Key { get; }
        public string Text { get; }
        public AgentIncidentLevel Level { get; }
        public DateTime OccurrenceTimeUtc { get; } = DateTime.UtcNow;
        public DateTime? LastTimeLoggedUtc { get; set; }

        protected AgentIncident(AgentIncidentKey key, string text, AgentIncidentLevel level)
        {
            Key = key;
            Text = text;
            Level = level;
        }
    }
}
