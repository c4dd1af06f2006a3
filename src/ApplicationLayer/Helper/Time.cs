using System;

namespace ApplicationLayer.Helper
{
    public static class Time
    {
        public static long GetUnixTimeNow()
        {
            // The epoch is converted to local time, so the span is measured from local midnight.
            DateTime TimeNowUTC = new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime();
            TimeSpan span = DateTime.Now - TimeNowUTC;

            double unixtime = span.TotalSeconds;
            if (DateTime.Now.IsDaylightSavingTime())
            {
                // During daylight saving an hour is subtracted; getDateFromUnix adds it back.
                unixtime -= 3600;
            }
            return Convert.ToInt64(unixtime);
        }

        public static DateTime getDateFromUnix(long unix)
        {
            DateTime TimeNowUTC = new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime();
            TimeNowUTC = TimeNowUTC.AddSeconds(unix);
            if (TimeNowUTC.IsDaylightSavingTime())
            {
                TimeNowUTC = TimeNowUTC.AddSeconds(3600);
            }
            return TimeNowUTC;
        }
    }

}
