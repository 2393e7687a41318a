/*
 * Exception for protocol errors, an InvalidOperationException carrying only a message.
 */
using System;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToDevices
{
    public class ProtocolException : InvalidOperationException
    {
        public ProtocolException(string message) : base(message)
        {
        }
    }
}
