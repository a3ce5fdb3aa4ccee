/*
 * Tests of the weekly event manager against a fake server without any menus, checking the states,
 * the cache, the attempts, the alerts and the rewards. Each test begins at the active date with
 * the server and cache empty and the player signed in, and Dispose restores the clock and clears
 * the cache. Requests are made through Run, which waits until every queued command has run, so
 * every assertion sees the server's answer. Native alerts are caught from the Unity log and
 * collected in alerts for the tests to compare.
 */
using System;
using System.Collections.Generic;
using Leaderboards;
using SaveGame;
using UnityEngine;
using WeeklyEvents;
using Xunit;

[Collection("Game")]
public class WeeklyEventTests : IDisposable
{
    /// <summary>
    /// One instant is inside the event's active window and the other comes after the event has
    /// ended.
    /// </summary>
    static readonly DateTime ActiveDate = new DateTime(2026, 12, 15, 0, 0, 0, DateTimeKind.Utc);
    static readonly DateTime EndedDate = new DateTime(2026, 12, 20, 12, 0, 0, DateTimeKind.Utc);
    static WeeklyEventManager Manager => WeeklyEventManager.Instance;
    /// <summary>
    /// Read before the constructor moves the clock, so Dispose can put it back.
    /// </summary>
    readonly DateTime startDate = Ntp.NtpClock.UtcNow;
    readonly List<string> alerts = new List<string>();

    // An active event, a signed-in player, no players on the server, nothing cached.
    public WeeklyEventTests(GameFixture fixture)
    {
        WeeklyEventsServer.Reset();
        ((ISaveable)Manager).CleanupBeforeOnLoad();
        SetDate(ActiveDate);
        LeaderboardService.Instance.Leaderboard.AuthenticateWithUI(null);
        // The handler is removed in Dispose so it doesn't keep collecting from later test classes.
        Application.logMessageReceived += OnLog;
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        Host.RunUntil(() => Manager.AllCommandsExecuted);
        ((ISaveable)Manager).CleanupBeforeOnLoad();
        SetDate(startDate);
    }

    void OnLog(string condition, string stackTrace, LogType type)
    {
        // Keeps only the text after the "NativeAlert: " prefix, and ignores every other log line.
        if (condition.StartsWith("NativeAlert: "))
            alerts.Add(condition.Substring("NativeAlert: ".Length));
    }

    static void SetDate(DateTime date)
    {
        // The frame after the clock change lets the event data update its state and timer.
        Ntp.NtpClock.Set(date);
        Host.RunFrame();
    }

    static void Run(Action request)
    {
        request();
        Assert.True(Host.RunUntil(() => Manager.AllCommandsExecuted));
    }

    // Requests a start and returns whether the server's answer made it free (null: refused).
    static bool? Start()
    {
        bool? free = null;
        Action<bool> onAuthorized = f => free = f;
        Manager.StartEventBattleAuthorized += onAuthorized;
        Run(Manager.RequestStartEventBattle);
        Manager.StartEventBattleAuthorized -= onAuthorized;
        return free;
    }

    [Fact]
    public void EventRunsFromPreparationThroughScoresToTheReward()
    {
        // Setting Me while inactive and seeing it null after the switch to Preparation shows that
        // the player's record is dropped on that switch.
        SetDate(new DateTime(2026, 12, 10, 0, 0, 0, DateTimeKind.Utc));
        Assert.Equal(WeeklyEventData.EventStates.Inactive, Manager.EventData.EventState);
        Manager.Me = new WeeklyEventManager.MeTemplate { Attempt = 2 };
        SetDate(new DateTime(2026, 12, 11, 12, 0, 0, DateTimeKind.Utc));
        Assert.Equal(WeeklyEventData.EventStates.Preparation, Manager.EventData.EventState);
        Assert.Null(Manager.Me);
        var left = TimeSpan.Zero;
        Action<TimeSpan> onTimer = t => left = t;
        Manager.EventData.TimerUpdated += onTimer;
        SetDate(ActiveDate);
        Manager.EventData.TimerUpdated -= onTimer;
        Assert.Equal(WeeklyEventData.EventStates.Active, Manager.EventData.EventState);
        // When the event turns active, the timer reports close to four days left, within one
        // second.
        Assert.InRange(left, TimeSpan.FromDays(4) - TimeSpan.FromSeconds(1), TimeSpan.FromDays(4));

        // me (404: an empty Me) and top fill the cache.
        Run(Manager.RequestLeaderBoardInfo);
        // Before any play, the server answers 404, which yields an empty record with 0 attempts
        // and an empty top.
        Assert.Equal(0, Manager.Me.Attempt);
        Assert.Empty(Manager.Top);

        Assert.True(Start());
        Run(() => Manager.SendEventBattleResults(7));
        // One free start and a post of 7 give attempt 1 and a best and total of 7. The only player
        // then ranks 1st, with 7 global kills and 1 user.
        Assert.Equal(new int?[] { 1, 7, 7 }, new[] { Manager.Me.Attempt, Manager.Me.Best, Manager.Me.Total });
        var first = Manager.Top[0];
        Assert.Equal(("Player", 7, 7), (first.Nick, first.Best, first.Score));
        Assert.Equal((1, 7, 1), (Manager.CurrentPlayerTopPosition, Manager.GlobalKills, Manager.TotalUsers));
        Assert.False(Manager.NeedShowRewardMenu);

        // The cache, the reward id and the notification id survive save and restart.
        Manager.LeaderBoardMenuShown();
        SaveGameService.Instance.Save();
        SaveGameService.Instance.Load();
        Assert.Equal(7, Manager.Top[0].Best);
        Assert.Equal(7, Manager.GlobalKills);
        Assert.False(Manager.NeedShowNotification);

        // After the end date the event is inactive and the reward for the position in the top is
        // due.
        SetDate(EndedDate);
        Assert.Equal(WeeklyEventData.EventStates.Inactive, Manager.EventData.EventState);
        Assert.True(Manager.NeedShowRewardMenu);
        var position = 0;
        WeeklyEventManager.EventReward onReward = p => position = p;
        Manager.GiveRewardForParticipationInEvent += onReward;
        Run(Manager.RequestReward);
        Manager.GiveRewardForParticipationInEvent -= onReward;
        Assert.Equal(1, position);
        // Claiming the reward clears the pending flag, and the whole run must not have raised any
        // alert.
        Manager.WeeklyEventRewardClaimed();
        Assert.False(Manager.NeedShowRewardMenu);
        Assert.Empty(alerts);
    }

    [Fact]
    public void FirstFreeAttemptsStartFreeThenStartsArePaid()
    {
        var free = new List<bool?>();
        // With three free attempts the loop makes four starts, and only the fourth is paid.
        for (int i = 0; i <= Manager.EventData.FreeAttempts; i++)
            free.Add(Start());
        Assert.Equal(new bool?[] { true, true, true, false }, free);
    }

    [Fact]
    public void StaleAttemptIsRefusedAndMeIsRefreshed()
    {
        Start();
        // A record claiming 0 attempts is behind the server's 1, so the start is refused and the
        // record is refreshed without any alert.
        Manager.Me = new WeeklyEventManager.MeTemplate { Attempt = 0 };
        Assert.Null(Start());
        Assert.Equal(1, Manager.Me.Attempt);
        Assert.Empty(alerts);
    }

    [Fact]
    public void SecondPostOfOneBattleHasNoTokenAndIsDenied()
    {
        Start();
        Run(() => Manager.SendEventBattleResults(3));
        // The first post uses the battle's token, so the second is denied, and the global kills
        // stay at the first post's 3.
        Run(() => Manager.SendEventBattleResults(3));
        Assert.Equal(new[] { "Access denied" }, alerts);
        Assert.Equal(3, Manager.GlobalKills);
    }

    [Theory]
    [InlineData(400, "Bad request")]
    [InlineData(404, "Data not found")]
    [InlineData(500, "Server error")]
    [InlineData(418, "Unknown error Response code: 418")]
    public void FailedAnswerShowsTheAlertForItsCode(int code, string alert)
    {
        // Each code forces a failure and must raise exactly one alert with its own text, and any
        // unknown code shows its number.
        WeeklyEventsServer.FailNext(code);
        Run(() => Manager.SendEventBattleResults(0));
        Assert.Equal(new[] { alert }, alerts);
    }

    [Fact]
    public void ZeroKillFirstBattleEarnsNoReward()
    {
        Start();
        Run(() => Manager.SendEventBattleResults(0));
        SetDate(EndedDate);
        // A first battle with zero kills leaves the player nothing to claim when the event ends.
        Assert.False(Manager.NeedShowRewardMenu);
    }

    [Fact]
    public void FailedRewardClaimClosesTheMenuAndStaysPending()
    {
        Start();
        Run(() => Manager.SendEventBattleResults(2));
        // Clearing the server drops the player, so the reward request gets 404. The menu closes
        // and the reward stays pending.
        WeeklyEventsServer.Reset();
        SetDate(EndedDate);
        var closed = false;
        Action onClose = () => closed = true;
        Manager.CloseWeeklyEventMenu += onClose;
        Run(Manager.RequestReward);
        Manager.CloseWeeklyEventMenu -= onClose;
        Assert.True(closed);
        Assert.Equal(new[] { "Data not found" }, alerts);
        Assert.True(Manager.NeedShowRewardMenu);
    }
}
