using System.Threading;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure.ProcessHandler
{
    internal abstract class ProcessHandlerBase
    {
        private static long lastDebugMessageId;

        protected readonly AzureDeviceClientCache deviceClientCache;
        protected readonly Logger logger;

        protected ProcessHandlerBase(AzureDeviceClientCache deviceClientCache, Logger logger)
        {
            this.deviceClientCache = deviceClientCache;
            this.logger = logger;
        }

        /// <summary>
        /// Numbers the messages of this process, across all handlers, so the log can follow each one.
        /// </summary>
        protected long GetNextDebugMessageId()
        {
            return Interlocked.Increment(ref lastDebugMessageId);
        }
    }
}
