/*
 * Formats how long ago a timestamp was as text such as "5 minutes ago". It picks the largest unit
 * whose count has reached one and truncates to whole units.
 */
using System;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils
{
    /// <summary>
    /// Various datetime extensions.
    /// </summary>
    public static class DateTimeUtils
    {
        public static string GetTimeAgoFormatted(DateTime? dateTime)
        {
            if (!dateTime.HasValue)
            {
                return "";
            }

            // The timestamp is compared with UtcNow, so callers must pass UTC values, because
            // subtraction ignores DateTime.Kind.
            var now = DateTime.UtcNow;
            if (dateTime.Value > now)
            {
                // Timestamps in the future give "just now".
                return "just now";
            }
            TimeSpan span = now - dateTime.Value;

            if (span.TotalMinutes < 1)
            {
                return FormatAgoValue(span.TotalSeconds, "second");
            }

            if (span.TotalHours < 1)
            {
                return FormatAgoValue(span.TotalMinutes, "minute");
            }

            if (span.TotalDays < 1)
            {
                return FormatAgoValue(span.TotalHours, "hour");
            }

            // Example: 90 minutes is 1.5 in TotalHours, which falls in the hour branch and gives
            // "1 hour ago".
            return FormatAgoValue(span.TotalDays, "day");
        }

        private static string FormatAgoValue(double value, string unit)
        {
            // The cast truncates, so 59.9 seconds gives "59 seconds ago" and zero gives "0 seconds
            // ago".
            int intValue = (int)value;
            string plural = intValue == 1 ? "" : "s";
            return string.Format("{0} {1}{2} ago", intValue, unit, plural);
        }
    }
}
