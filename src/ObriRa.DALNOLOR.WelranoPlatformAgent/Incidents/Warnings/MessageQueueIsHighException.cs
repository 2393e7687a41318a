/*
 * A warning incident keyed by its code alone, with fixed text; no parameter tells two of them
 * apart.
 */
namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents.Warnings
{
    public class MessageQueueIsHighException : AgentIncident
    {
        public MessageQueueIsHighException()
            : base(new AgentIncidentKey(AgentIncidentCode.MESSAGE_QUEUE_IS_HIGH),
                  "More than 100 messages wait in the priority message queue; the cloud may be unreachable.",
                  AgentIncidentLevel.Warning)
        {
        }
    }
}
