/*
 * Formats durations and date-times as display strings, taking the order of day and month from
 * Constants.TIME_FORMAT_DD_MM_YYYY.
 */
using UnityEngine;
using System;

public static class NumberUtil {
    public static string FormatTimeMsToMinute(int timeMs)
    {
        // Integer division drops partial units. 3,725,000 ms is 3725 s, which is 62 min 5 s, then
        // 1 h 2 min, giving "01:02:05". Under an hour the result is "mm:ss".
        int seconds = timeMs / 1000;
        int min = seconds / 60;
        int sec = seconds % 60;

        if (min < 60)
            return String.Format("{0:D2}:{1:D2}", min, sec);

        int hour = min / 60;
        min = min % 60;

        if (hour < 24)
            return String.Format("{0:D2}:{1:D2}:{2:D2}", hour, min, sec);
        int day = hour / 24;
        hour = hour % 24;
        return String.Format("{0} {1} {2:D2}:{3:D2}:{4:D2}", day, Localization.Get("day_s"), hour, min, sec);
    }

    public static string FormatTime(DateTime time, bool lineBreak, bool includeSecond = false)
    {
        // Builds a pattern such as "HH:mm:ss dd/MM/yyyy", with a newline in place of the space
        // when lineBreak is set.
        return time.ToString(
            string.Format("{0}{1}{2}{3}", 
                "HH:mm",
                includeSecond ? ":ss" : string.Empty,
                lineBreak ? '\n' : ' ',
                Constants.TIME_FORMAT_DD_MM_YYYY ? "dd/MM/yyyy" : "MM/dd/yyyy"
            ));
    }

    public static string FormatDate(DateTime time)
    {
        return Constants.TIME_FORMAT_DD_MM_YYYY ? time.ToString("dd/MM/yyyy") : time.ToString("MM/dd/yyyy");
    }
}
