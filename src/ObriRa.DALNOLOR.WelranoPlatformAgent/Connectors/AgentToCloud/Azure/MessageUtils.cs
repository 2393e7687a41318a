using System.Text;
using Microsoft.Azure.Devices.Client;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure
{
    internal static class MessageUtils
    {
        /// <summary>
        /// Encoding of every message body and of the persisted queue's strings.
        /// </summary>
        internal static readonly Encoding MessageEncoding = Encoding.UTF8;

        internal static byte[] GetMessageBody(Message message)
        {
            return message.GetBytes();
        }
    }
}
