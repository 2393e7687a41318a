using System;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils
{
    /// <summary>
    /// String extension methods.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Returns a original string or a maximum length substraction if string if longer than maxLength
        /// </summary>
        /// <param name="value">String to trunctate</param>
        /// <param name="maxLength">Maximum string length</param>
        /// <returns>String</returns>
        public static string Truncate(this string value, int maxLength)
        {
            // Null and empty strings come back unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            if (value.Length > maxLength)
            {
                // No ellipsis is added, unlike TruncateMessage. A negative maxLength throws for
                // non-empty text.
                return value.Substring(0, maxLength);
            }
            return value;
        }
    }
}
