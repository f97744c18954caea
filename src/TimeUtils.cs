using System;
using System.Globalization;

/// <summary>
/// Unix time helpers and the time texts of the interface. Unix timestamps are whole seconds since
/// 1970-01-01 UTC; texts and DateTimes handed to the interface are in local time.
/// </summary>
public static class TimeUtils
{
    private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// The current unix time from the local clock.
    /// </summary>
    public static int UnixTimestamp()
    {
        return (int)(DateTime.UtcNow - Epoch).TotalSeconds;
    }

    /// <summary>
    /// The local date and time of a unix timestamp.
    /// </summary>
    public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
    {
        return Epoch.AddSeconds(unixTimeStamp).ToLocalTime();
    }

    /// <summary>
    /// Date and time of a unix timestamp for display, local time, e.g. "2019-03-07 18:05".
    /// </summary>
    public static string FormatNice(int unixTimestamp)
    {
        return UnixTimeStampToDateTime(unixTimestamp).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Short English month name of a month number 1 to 12, e.g. 3 gives "Mar"; other numbers give
    /// an empty string.
    /// </summary>
    public static string FormatNiceMonthShort(int month)
    {
        if (month < 1 || month > 12)
        {
            return string.Empty;
        }
        return CultureInfo.InvariantCulture.DateTimeFormat.GetAbbreviatedMonthName(month);
    }

    /// <summary>
    /// A remaining time in its two largest units, seconds dropped while days are shown: 90061 gives
    /// "1d 1h 1m", 3720 "1h 2m", 75 "1m 15s", 9 "9s"; zero and negative times give "0s".
    /// </summary>
    public static string FormatCountdownNice(int seconds)
    {
        if (seconds <= 0)
        {
            return "0s";
        }
        int days = seconds / 86400;
        int hours = seconds / 3600 % 24;
        int minutes = seconds / 60 % 60;
        int secs = seconds % 60;
        if (days > 0)
        {
            return string.Format("{0}d {1}h {2}m", days, hours, minutes);
        }
        if (hours > 0)
        {
            return string.Format("{0}h {1}m", hours, minutes);
        }
        if (minutes > 0)
        {
            return string.Format("{0}m {1}s", minutes, secs);
        }
        return string.Format("{0}s", secs);
    }

    /// <summary>
    /// True when hour lies in the daily window from start to end, both included; a window with
    /// start after end runs over midnight, e.g. 22 to 3 contains 23 and 1 but not 12.
    /// </summary>
    public static bool IsBetween24Hour(int hour, int start, int end)
    {
        hour = Wrap24(hour);
        start = Wrap24(start);
        end = Wrap24(end);
        if (start <= end)
        {
            return hour >= start && hour <= end;
        }
        return hour >= start || hour <= end;
    }

    /// <summary>
    /// The local hour (0 to 23) of a UTC hour today; hours outside 0 to 23 wrap, so 24 is read as
    /// 0.
    /// </summary>
    public static int UtcHourToLocalHour(int utcHour)
    {
        var nowUtc = DateTime.UtcNow;
        var utc = new DateTime(nowUtc.Year, nowUtc.Month, nowUtc.Day, 0, 0, 0, DateTimeKind.Utc).AddHours(Wrap24(utcHour));
        return utc.ToLocalTime().Hour;
    }

    /// <summary>
    /// Seconds to wait before retry number errorCount + 1: baseSeconds doubled per earlier error,
    /// doubled at most maxDoublings times, e.g. with 8 and 1 the waits are 1, 2, 4, ... 256, 256.
    /// </summary>
    public static double BackoffTime(int errorCount, int maxDoublings, double baseSeconds)
    {
        int doublings = Math.Max(0, Math.Min(errorCount, maxDoublings));
        return baseSeconds * Math.Pow(2.0, doublings);
    }

    private static int Wrap24(int hour)
    {
        return ((hour % 24) + 24) % 24;
    }
}
