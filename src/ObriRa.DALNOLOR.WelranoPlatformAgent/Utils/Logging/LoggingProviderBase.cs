/*
 * Abstract base for logging providers that leaves Log and LogTruncated to subclasses. It supplies
 * two helpers: one turns a context object into a line of text, and one shortens long messages.
 */
using System.Collections.Generic;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging
{
    /// <summary>
    /// Base implementation of ILoggingProvider.
    /// </summary>
    abstract class LoggingProviderBase : ILoggingProvider
    {
        public abstract void Log(string module, LogLevel logLevel, string message, object context = null);

        /// <summary>
        /// Logs the message to the ILoggingProvider for the specified LogLevel and module.
        /// The total message length is limited to maxChars.
        /// </summary>
        public abstract void LogTruncated(string module, LogLevel logLevel, string message, int maxChars);

        /// <summary>
        /// The context must be non-null, and the log4net provider checks this before calling. The
        /// prefix is normally the runtime type name and the content its ToString. Lists of chambers
        /// or strings are written as their ':'-joined elements instead, so a List&lt;string&gt; of
        /// "a","b" gives "Context Data [List of String]: a:b".
        /// </summary>
        protected string GetContextString(object context)
        {
            var objectDescriptionPrefix = context.GetType().Name;
            var objectDescriptionContent = context.ToString();

            if (context is List<DataModel.Chamber>)
            {
                objectDescriptionPrefix = $"List of {typeof(DataModel.Chamber).Name}";
                objectDescriptionContent = CollectionUtils.JoinList(context as List<DataModel.Chamber>);
            }
            else if (context is List<string>)
            {
                objectDescriptionPrefix = $"List of {typeof(string).Name}";
                objectDescriptionContent = CollectionUtils.JoinList(context as List<string>);
            }

            return $"Context Data [{objectDescriptionPrefix}]: {objectDescriptionContent}";
        }

        internal string TruncateMessage(string message, int maxChars)
        {
            // Example: maxChars 5 on "abcdefgh" gives "abcde...", so a result can run to
            // maxChars+3 characters. A negative maxChars makes Substring throw.
            if (maxChars < message.Length)
            {
                return message.Substring(0, maxChars) + "...";
            }
            return message;
        }
    }
}
