/*
 * Lets agent errors be thrown as exceptions and also kept as incidents. Each one carries a key
 * made of a code and an optional parameter, the Error level, and the moment it was created. The
 * subclasses fix the code and build the message from the device id, which also becomes the key's
 * parameter. Incidents of one code for different devices therefore stay apart, while repeats for
 * the same device share a key.
 */
using System;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Incidents.Exceptions
{
    /// <summary>
    /// An error of the agent that can be thrown and is kept as an incident. The parameter, for
    /// example a device id, tells incidents of one code apart.
    /// </summary>
    public class AgentException : Exception, IAgentIncident
    {
        public AgentIncidentKey Key { get; }
        public virtual string Text => Message;
        public AgentIncidentLevel Level => AgentIncidentLevel.Error;
        /// <summary>
        /// Set when the exception object is created, not when it is thrown or recorded.
        /// </summary>
        public DateTime OccurrenceTimeUtc { get; } = DateTime.UtcNow;
        /// <summary>
        /// Nothing here assigns it, so it stays null until set from outside.
        /// </summary>
        public DateTime? LastTimeLoggedUtc { get; set; }

        public AgentException(AgentIncidentCode code, string message, Exception innerException = null)
            : this(code, null, message, innerException)
        {
        }

        public AgentException(AgentIncidentCode code, string parameter, string message, Exception innerException)
            : base(message, innerException)
        {
            // The shorter constructor passes a null parameter, so those incidents are keyed by
            // their code alone.
            Key = new AgentIncidentKey(code, parameter);
        }
    }

    public class GatewayNotRegisteredException : AgentException
    {
        private string linkToConfigurationMenu;

        public GatewayNotRegisteredException(string gatewayDeviceId)
            : base(AgentIncidentCode.GATEWAY_NOT_REGISTERED, gatewayDeviceId, $"The gateway {gatewayDeviceId} is not registered.", null)
        {
        }

        /// <summary>
        /// Example: with the link "&lt;a href=\"Configuration\"&gt;Configuration&lt;/a&gt;" the text
        /// ends "Register it on the page &lt;a ...&gt;Configuration&lt;/a&gt;."
        /// </summary>
        public void SetLinkToConfigurationMenu(string link)
        {
            linkToConfigurationMenu = link;
        }

        /// <summary>
        /// Message stays as built in the constructor and only Text gains the link, so Message and
        /// Text differ once a link is set.
        /// </summary>
        public override string Text => linkToConfigurationMenu == null ? Message : $"{Message} Register it on the page {linkToConfigurationMenu}.";
    }

    public class ChamberNotRegisteredException : AgentException
    {
        public ChamberNotRegisteredException(string deviceId)
            : base(AgentIncidentCode.CHAMBER_NOT_REGISTERED, deviceId, $"The chamber {deviceId} is not registered with the cloud.", null)
        {
        }
    }

    public class CloudIsDisconnectedException : AgentException
    {
        public CloudIsDisconnectedException(Exception innerException = null)
            : base(AgentIncidentCode.CLOUD_IS_DISCONNECTED, "The connection to the cloud is lost.", innerException)
        {
        }
    }

    public class OtherCloudCommunicationErrorException : AgentException
    {
        public OtherCloudCommunicationErrorException(string deviceId, Exception innerException)
            : base(AgentIncidentCode.OTHER_CLOUD_COMMUNICATION_ERROR, deviceId,
                  $"Communication with the cloud failed for device {deviceId}: {innerException?.Message}", innerException)
        {
        }
    }
}
