/*
 * Reads four config values into properties on each load. Each key must be present, with the three
 * star counts as integers and the cooldown as a duration.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Feature unlocks by earned stars and the weekly events' top request cooldown, from config.
/// </summary>
public class WebConfigParams : CommonReader
{
    private static WebConfigParams instance = new WebConfigParams();

    private WebConfigParams()
        : base("webConfig_")
    {
    }

    public static WebConfigParams Instance
    {
        get { return instance; }
    }

    public int BuffUnlockStars { get; private set; }
    public int TimeBoxesUnlockStars { get; private set; }
    public int WeeklyEventsUnlockStars { get; private set; }
    public TimeSpan WeeklyEventsTopRequestCooldown { get; private set; }

    /// <summary>
    /// Nothing to clear, since each load overwrites all four properties.
    /// </summary>
    public override void ClearLoadedItems()
    {
    }

    public override bool LoadItems(Dictionary<string, object> dict)
    {
        // A missing key throws KeyNotFoundException and a non-integer value throws
        // FormatException.
        BuffUnlockStars = int.Parse((string)dict[ItemPrefix + "BuffUnlockStars"]);
        TimeBoxesUnlockStars = int.Parse((string)dict[ItemPrefix + "TimeBoxesUnlockStars"]);
        WeeklyEventsUnlockStars = int.Parse((string)dict[ItemPrefix + "WeeklyEventsUnlockStars"]);
        // "08:00:00" gives eight hours and "1.00:00:00" gives one day.
        WeeklyEventsTopRequestCooldown = TimeUtils.ParseInvariant((string)dict[ItemPrefix + "WeeklyEventsTopRequestCooldown"]);
        return true;
    }
}
