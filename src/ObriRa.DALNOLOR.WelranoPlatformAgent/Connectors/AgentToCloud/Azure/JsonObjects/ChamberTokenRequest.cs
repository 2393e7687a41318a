using System;
using System.Collections.Generic;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.JsonObjects
{
    /// <summary>
    /// Asks the cloud for the chambers' connections; it answers through the gateway's
    /// setChamberConnections method.
    /// </summary>
    internal class ChamberTokenRequest : AzureJsonMessageBase
    {
        public ChamberTokenRequest(string tenantId, DateTime timestamp, List<string> chambers, string correlationId)
            : base("chamber-token-request", tenantId, timestamp)
        {
            Chambers = chambers;
            CorrelationId = correlationId;
        }

        public List<string> Chambers { get; private set; }
        public string CorrelationId { get; private set; }
    }
}
