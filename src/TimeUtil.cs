using System;

public static class TimeUtil
{
    public static long GetTimeStamp()
    {
        return ClientConfig.GetTimeStamp();
    }

    /// <summary>
    /// Milliseconds since the Unix epoch, as local time for display.
    /// </summary>
    public static DateTime UnixTimeStampToDateTime(long ms)
    {
        return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(ms).ToLocalTime();
    }
}
