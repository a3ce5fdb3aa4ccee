using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>
/// The weekly event from the config's weeklyEvent_instance: its id, the dates (UTC, such as
/// "2026-12-07 00:00:00") that start its preparation, active and reward-waiting phases and the
/// date it ends, and its battle terms. The state follows the NTP-based date.
/// </summary>
public class WeeklyEventData
{
    public enum EventStates
    {
        Inactive,
        Preparation,
        Active,
        RewardWaiting
    }

    private static readonly string[] PhaseKeys = { "preparationStart", "activeStart", "rewardWaitingStart", "endDate" };

    /// <summary>
    /// Starts of Preparation, Active and RewardWaiting, then the end; before the first and from
    /// the end on the event is Inactive.
    /// </summary>
    private readonly DateTime[] phaseStarts;

    public event Action<EventStates> EventStateChanged = delegate { };

    /// <summary>
    /// Time left until the next phase starts (zero once the event has ended), on each date tick.
    /// </summary>
    public event Action<TimeSpan> TimerUpdated = delegate { };

    public WeeklyEventData(Dictionary<string, object> eventJson)
    {
        CurrentEventId = ReadInt(eventJson, "id");
        KillsToComplete = ReadInt(eventJson, "killsToComplete");
        StartCost = ReadInt(eventJson, "startCost");
        FreeAttempts = ReadInt(eventJson, "freeAttempts");
        MissionID = ReadInt(eventJson, "missionId");
        phaseStarts = PhaseKeys.Select(k => DateTime.Parse((string)eventJson[k], CultureInfo.InvariantCulture)).ToArray();

        EventState = GetState(ConfigAndDateLoader.Instance.NTPBasedDate);
        ConfigAndDateLoader.Instance.NTPDateChanged += OnDateChanged;
    }

    public EventStates EventState { get; private set; }
    public int CurrentEventId { get; private set; }
    public int FreeAttempts { get; private set; }
    public int KillsToComplete { get; private set; }
    public int StartCost { get; private set; }
    public int MissionID { get; private set; }

    public void Dispose()
    {
        ConfigAndDateLoader.Instance.NTPDateChanged -= OnDateChanged;
    }

    private void OnDateChanged(DateTime date)
    {
        var state = GetState(date);
        if (state != EventState)
        {
            EventState = state;
            EventStateChanged(state);
        }

        var next = phaseStarts.FirstOrDefault(d => d > date);
        TimerUpdated(next == default(DateTime) ? TimeSpan.Zero : next - date);
    }

    private EventStates GetState(DateTime date)
    {
        var phase = phaseStarts.Count(d => d <= date);
        return phase > 0 && phase < phaseStarts.Length ? (EventStates)phase : EventStates.Inactive;
    }

    private static int ReadInt(Dictionary<string, object> eventJson, string key)
    {
        return int.Parse((string)eventJson[key], CultureInfo.InvariantCulture);
    }
}
