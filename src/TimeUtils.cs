using System;
using System.Collections.Generic;
using System.Globalization;

public static class TimeUtils
{
    /// <summary>
    /// Reads a config duration such as "08:00:00" or "1.00:00:00" (days.hours:minutes:seconds).
    /// </summary>
    public static TimeSpan ParseInvariant(string value)
    {
        return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
    }

    public static TimeSpan TimezoneOffset
    {
        get { return TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow); }
    }

    /// <summary>
    /// The largest units first, at most unitsCount of them: 1 day 2 hours 5 minutes with 2 units
    /// gives "1d 2h".
    /// </summary>
    public static string GetDurationText(TimeSpan duration, int unitsCount)
    {
        var units = new List<string>();
        int[] values = { duration.Days, duration.Hours, duration.Minutes, duration.Seconds };
        string[] names = { "d", "h", "m", "s" };
        for (int i = 0; i < values.Length && units.Count < unitsCount; i++)
        {
            if (values[i] > 0 || units.Count > 0 || i == values.Length - 1)
                units.Add(values[i] + names[i]);
        }
        return string.Join(" ", units);
    }
}
