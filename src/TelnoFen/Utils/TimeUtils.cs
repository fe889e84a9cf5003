using System;

namespace TelnoFen.Utils
{
    /// <summary>
    /// Countdowns between two server timestamps in seconds.
    /// </summary>
    public static class TimeUtils
    {
        /// <summary>
        /// Seconds from now to end, never below zero.
        /// </summary>
        public static int GetSecondsLeft(int now, int end)
        {
            return Math.Max(0, end - now);
        }

        /// <summary>
        /// The time left as "m:ss", or "h:mm:ss" from one hour up: 75 seconds give "1:15".
        /// </summary>
        public static string GetTimeLeft(int now, int end)
        {
            int seconds = GetSecondsLeft(now, end);
            int hours = seconds / 3600;
            int minutes = seconds / 60 % 60;
            if (hours > 0)
            {
                return string.Format("{0}:{1:00}:{2:00}", hours, minutes, seconds % 60);
            }
            return string.Format("{0}:{1:00}", minutes, seconds % 60);
        }
    }
}
