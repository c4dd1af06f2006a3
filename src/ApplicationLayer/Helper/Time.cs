/*
 * Converts between Unix seconds and local DateTime values, measuring from the Unix epoch expressed
 * in local time. Both methods apply a one-hour adjustment during daylight saving time:
 * GetUnixTimeNow subtracts 3600 seconds, and getDateFromUnix adds them.
 */
using System;

namespace ApplicationLayer.Helper
{
    public static class Time
    {
        public static long GetUnixTimeNow()
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime();
            TimeSpan span = DateTime.Now - epoch;

            double unixtime = span.TotalSeconds;
            if (DateTime.Now.IsDaylightSavingTime())
            {
                unixtime -= 3600;
            }
            return Convert.ToInt64(unixtime);
        }

        public static DateTime getDateFromUnix(long unix)
        {
            DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime();
            date = date.AddSeconds(unix);
            if (date.IsDaylightSavingTime())
            {
                date = date.AddSeconds(3600);
            }
            return date;
        }
    }

}
