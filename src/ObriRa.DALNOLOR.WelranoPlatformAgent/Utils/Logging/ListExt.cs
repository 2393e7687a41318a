using System.Collections.Generic;
using System.Text;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud;
using ObriRa.DALNOLOR.WelranoPlatformAgent.Connectors.AgentToCloud.Azure;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils.Logging
{
    /// <summary>
    /// List extensions.
    /// </summary>
    static class ListExt
    {
        /// <summary>
        /// String representation of list elements.
        /// </summary>
        public static string ToString<T>(this IEnumerable<T> list, string separator)
        {
            // Any sequence is accepted. A separator is added only once the builder holds text.
            // Empty leading elements therefore get none: with "," the sequence "", "a" gives "a".
            var builder = new StringBuilder();

            foreach (object obj in list)
            {
                if (builder.Length > 0)
                {
                    builder.Append(separator);
                }
                builder.Append(obj);
            }

            return builder.ToString();
        }
    }
}
