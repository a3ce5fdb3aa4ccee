/*
 * UI tests for the weekly event menus, driven through button clicks and private fields that are
 * read by reflection. The constructor resets the fake server and the manager's cache, moves the
 * clock into the event, runs a frame and signs the player in. Dispose undoes this: it hides the
 * menus, waits for pending commands, clears the cache and puts the coin balance and clock back to
 * what they were. The tests follow a free start, a paid start, the end-of-battle post with its
 * retries, the leaderboard rows and the reward claim, each through the menus a player would see.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Leaderboards;
using SaveGame;
using UnityEngine;
using UnityEngine.UI;
using WeeklyEvents;
using Xunit;

[Collection("Game")]
public class WeeklyEventMenuTests : IDisposable
{
    static readonly DateTime ActiveDate = new DateTime(2026, 12, 14, 12, 0, 0, DateTimeKind.Utc);
    static WeeklyEventManager Manager => WeeklyEventManager.Instance;
    static int Coins => MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins);
    /// <summary>
    /// Field initializers run before the constructor body, so this reads the clock and the balance
    /// from before the test moved the date.
    /// </summary>
    readonly DateTime startDate = Ntp.NtpClock.UtcNow;
    readonly int startCoins = Coins;

    // An active event, a signed-in player, no players on the server, nothing cached.
    public WeeklyEventMenuTests(GameFixture fixture)
    {
        WeeklyEventsServer.Reset();
        ((ISaveable)Manager).CleanupBeforeOnLoad();
        Ntp.NtpClock.Set(ActiveDate);
        Host.RunFrame();
        LeaderboardService.Instance.Leaderboard.AuthenticateWithUI(null);
    }

    // Back on the map with no menu showing, at the date and balance the test found.
    public void Dispose()
    {
        // Clears the request to show the leaderboard, then leaves any battle so the map is the
        // active scene again.
        Manager.NeedShowLeaderboardMenu = false;
        if (GameController.Instance != null)
            GameController.Instance.ExitFromBattle(false, true, null);
        // Only the menus these tests open are hidden. FindMenuGetter may return null, and then
        // that menu is skipped.
        foreach (var type in new[] { typeof(WeeklyEventMenu), typeof(CurrenciesMenu), typeof(BattleDeckMenu), typeof(WeeklyEventRewardMenu) })
            MenuManager.Instance.FindMenuGetter(type)?.GetMenu().Hide();
        // Waits for pending server commands, then runs one more second of host time before the
        // cache is cleared.
        Host.RunUntil(() => Manager.AllCommandsExecuted);
        Host.RunFor(1);
        ((ISaveable)Manager).CleanupBeforeOnLoad();
        // Adds or removes the difference so the balance ends exactly at startCoins. For example,
        // 1000 at the start and 5 now adds 995.
        if (Coins < startCoins)
            MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, startCoins - Coins);
        else
            MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, Coins - startCoins);
        Ntp.NtpClock.Set(startDate);
        Host.RunFrame();
    }

    /// <summary>
    /// Reads a private instance field by name. An unknown name makes GetField return null and the
    /// GetValue call then throws, and a wrong T makes the cast throw.
    /// </summary>
    static T Get<T>(object owner, string field) =>
        (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

    static T Menu<T>() where T : CommonMenu => (T)MenuManager.Instance.FindMenuGetter(typeof(T)).GetMenu();

    /// <summary>
    /// activeSelf looks only at the object's own flag and ignores its parents.
    /// </summary>
    static bool Active(Component c) => c.gameObject.activeSelf;

    // A start the server authorizes, with no menu listening.
    static void AuthorizeStart()
    {
        bool authorized = false;
        // Any answer counts here, free or paid, and the handler is removed once it has fired so
        // later tests don't see it.
        Action<bool> onAuthorized = free => authorized = true;
        Manager.StartEventBattleAuthorized += onAuthorized;
        Manager.RequestStartEventBattle();
        Assert.True(Host.RunUntil(() => authorized));
        Manager.StartEventBattleAuthorized -= onAuthorized;
    }

    static void StartEventBattle()
    {
        AuthorizeStart();
        // Loads the event's mission directly, the way a menu would after an authorized start.
        MapController.Instance.LoadBattle(MissionsStorage.Instance.Missions[Manager.EventData.MissionID]);
    }

    [Fact]
    public void MenuShowsTheEventAndAFreeStartLoadsItsBattle()
    {
        // The map's waiting indicator, whose fade shows while a request is in flight.
        var indicator = Get<WeeklyEventWaitingIndicatorController>(MapController.Instance, "weeklyEventWaitingIndicator");
        MenuManager.Instance.Present<WeeklyEventMenu>();
        var menu = Menu<WeeklyEventMenu>();
        // Waits until the player's record has arrived and no command is pending, then runs just
        // over a second more before the texts are read.
        Assert.True(Host.RunUntil(() => Manager.Me != null && Manager.AllCommandsExecuted));
        Host.RunFor(1.1f);

        Assert.Equal("Time left: 4d 11h", Get<TextV2>(menu, "timerText").text);
        Assert.Equal("Global goal: 100 000", Get<TextV2>(menu, "globalEventGoalText").text);
        Assert.Equal("Free tries: 3/3", Get<TextV2>(menu, "freeTriesText").text);
        Assert.True(Active(Get<TextV2>(menu, "globalKillsCounter")));
        Assert.True(Get<GameObject>(menu, "infoPanel").activeSelf);
        Assert.True(Active(Get<RectTransform>(menu, "startButtonPlace")));
        Assert.True(Active(Get<Button>(menu, "freeStartButton")));
        Assert.False(Active(Get<Button>(menu, "coinsStartButton")));

        // The fade shows at once on click and is gone once every command has run.
        Get<Button>(menu, "freeStartButton").onClick.Invoke();
        Assert.True(Active(Get<RawImage>(indicator, "fadeFg")));
        Assert.True(Host.RunUntil(() => Manager.AllCommandsExecuted));
        Assert.False(Active(Get<RawImage>(indicator, "fadeFg")));
        Assert.True(Host.RunUntil(() => GameController.Instance != null));
        Assert.Same(GameController.Instance, Game.Instance.SceneController);
        Assert.Equal(Manager.EventData.MissionID, GameController.Settings.Mission.Id);
        // A free start raises the attempt count to 1 and leaves the balance unchanged.
        Assert.Equal(1, Manager.Me.Attempt);
        Assert.Equal(startCoins, Coins);
    }

    [Fact]
    public void CoinStartAfterTheFreeTriesOpensTheShopOrTakesTheCoins()
    {
        // Uses up every free attempt without a menu, so the menu offers only the coin start.
        for (int i = 0; i < Manager.EventData.FreeAttempts; i++)
            AuthorizeStart();
        MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, Coins);
        MenuManager.Instance.Present<WeeklyEventMenu>();
        var menu = Menu<WeeklyEventMenu>();
        Assert.True(Host.RunUntil(() => Manager.AllCommandsExecuted));
        var coinsStart = Get<Button>(menu, "coinsStartButton");
        Assert.True(Active(coinsStart));
        Assert.False(Active(Get<Button>(menu, "freeStartButton")));

        // With zero coins the click opens the currency shop instead of sending a request, so no
        // command is pending.
        coinsStart.onClick.Invoke();
        Assert.True(Menu<CurrenciesMenu>().IsShowing);
        Assert.True(Manager.AllCommandsExecuted);

        // The start takes StartCost from a balance of StartCost + 5, which leaves exactly 5 coins.
        MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, Manager.EventData.StartCost + 5);
        coinsStart.onClick.Invoke();
        Assert.True(Host.RunUntil(() => GameController.Instance != null));
        Assert.Equal(5, Coins);
    }

    [Fact]
    public void EndBattleMenuPostsTheKillsAndOkReturnsToTheLeaderboard()
    {
        // Adds a Medic to the selected units so the posted deck has a known last slot. The unit is
        // removed again at the end of the test.
        var selected = UnitsManager.Instance.UnitsSelectedForBattle;
        selected.Add(CreatureTemplate.CreatureType.Medic);
        StartEventBattle();
        // Seven kill events make a score of 7, and the end menu posts it when it opens.
        for (int i = 0; i < 7; i++)
            Events.Instance.RaiseUnitKilled(null);
        MenuManager.Instance.Present<WeeklyEventEndBattleMenu>();
        var end = Menu<WeeklyEventEndBattleMenu>();
        // The OK button shows only after the post has succeeded, and then retry stays hidden.
        Assert.True(Host.RunUntil(() => Active(Get<Button>(end, "buttonOk"))));
        Assert.False(Active(Get<Button>(end, "retryButton")));
        Assert.Equal("7", Get<TextV2>(end, "bestText").text);
        Assert.Equal(7, Manager.Me.Best);

        // OK leaves the battle, returns to the map and opens the event menu.
        Get<Button>(end, "buttonOk").onClick.Invoke();
        Host.RunFrame();
        Assert.Null(GameController.Instance);
        Assert.Same(MapController.Instance, Game.Instance.SceneController);
        var menu = Menu<WeeklyEventMenu>();
        Assert.True(menu.IsShowing);
        Assert.True(Host.RunUntil(() => Manager.AllCommandsExecuted));
        var panels = Get<WeeklyEventMenuPanelsController>(menu, "panels");
        // The first leaderboard row belongs to the signed-in player, so it is highlighted and
        // ranked #1.
        var row = Get<List<WeeklyEventPanel>>(panels, "panels")[0];
        Assert.True(Active(row));
        Assert.Equal("Player", Get<TextV2>(row, "nickText").text);
        Assert.True(Get<GameObject>(row, "currentPlayerHighlight").activeSelf);
        Assert.Equal("#1", Get<TextV2>(Get<List<WeeklyEventRewardPanel>>(panels, "rewardPanels")[0], "positionText").text);

        // The row's deck popup: a slot per unit of the posted deck, with its level.
        Get<Button>(row, "deckButton").onClick.Invoke();
        var deck = Get<BattleDeckMenuUnit[]>(Menu<BattleDeckMenu>(), "units");
        // The slot at index Count - 1 holds the added Medic at level 0, and the slot after it is
        // hidden because the deck has no more units.
        Assert.True(Active(deck[selected.Count - 1]));
        Assert.Equal("Lv. 0", Get<TextV2>(deck[selected.Count - 1], "levelText").text);
        Assert.False(Active(deck[selected.Count]));
        selected.Remove(CreatureTemplate.CreatureType.Medic);
    }

    [Fact]
    public void FailedPostsShowRetryUntilTheFourthSendShowsOk()
    {
        StartEventBattle();
        // The first send fails before the menu is even presented.
        WeeklyEventsServer.FailNext(500);
        MenuManager.Instance.Present<WeeklyEventEndBattleMenu>();
        var end = Menu<WeeklyEventEndBattleMenu>();
        var ok = Get<Button>(end, "buttonOk");
        var retry = Get<Button>(end, "retryButton");
        // Each pass of the loop forces a failure. Sends one to three show retry, and the fourth
        // shows OK even though it failed too.
        for (int send = 1; send <= 4; send++)
        {
            if (send > 1)
            {
                WeeklyEventsServer.FailNext(500);
                retry.onClick.Invoke();
            }
            Assert.True(Host.RunUntil(() => Active(ok) || Active(retry)));
            Assert.Equal(send == 4, Active(ok));
        }

        // Shown again, the menu waits for the new answer and counts its sends anew.
        WeeklyEventsServer.FailNext(500);
        MenuManager.Instance.Present<WeeklyEventEndBattleMenu>();
        // Right after it is presented again, both buttons stay hidden until the new answer
        // arrives.
        Assert.False(Active(ok) || Active(retry));
        Assert.True(Host.RunUntil(() => Active(ok) || Active(retry)));
        Assert.True(Active(retry));
    }

    [Fact]
    public void ReopenedAfterLeavingTheTopShowsNoFloatingRow()
    {
        // Last week the player led the top.
        AuthorizeStart();
        // A post of 5 by the only player puts them at the top.
        Manager.SendEventBattleResults(5);
        Assert.True(Host.RunUntil(() => Manager.AllCommandsExecuted));
        MenuManager.Instance.Present<WeeklyEventMenu>();
        var menu = Menu<WeeklyEventMenu>();
        Assert.True(Host.RunUntil(() => Manager.AllCommandsExecuted));
        var panels = Get<WeeklyEventMenuPanelsController>(menu, "panels");
        var row = Get<List<WeeklyEventPanel>>(panels, "panels")[0];
        Assert.True(Get<GameObject>(row, "currentPlayerHighlight").activeSelf);
        menu.Hide();

        // A new week that another player has joined and the player not yet.
        WeeklyEventsServer.Reset();
        ((ISaveable)Manager).CleanupBeforeOnLoad();
        // The stored id is restored in finally, so the switch to another player is undone even if
        // the post fails.
        var playerId = HostSettings.Get("gameCenter.playerId", null);
        HostSettings.Set("gameCenter.playerId", "G:0002");
        try
        {
            AuthorizeStart();
            Manager.SendEventBattleResults(3);
            Assert.True(Host.RunUntil(() => Manager.AllCommandsExecuted));
        }
        finally { HostSettings.Set("gameCenter.playerId", playerId); }
        ((ISaveable)Manager).CleanupBeforeOnLoad();

        // The list scrolled so that the row lies below the floating row.
        row.transform.localPosition = new Vector3(0, -500, 0);
        MenuManager.Instance.Present<WeeklyEventMenu>();
        Assert.True(Host.RunUntil(() => Manager.Me != null && Manager.AllCommandsExecuted));
        Host.RunFrame();
        // Position 0 means the player has no place in the new top. The other player's row shows,
        // and the floating row for the player stays hidden.
        Assert.Equal(0, Manager.CurrentPlayerTopPosition);
        Assert.True(Active(row));
        Assert.False(Active(Get<WeeklyEventPanel>(panels, "panelMe")));
    }

    [Fact]
    public void RewardMenuShowsThePositionsRewardAndOkGivesIt()
    {
        // Badges are not restored by Dispose, so the test notes the count and removes the 20 it
        // gave.
        int badges = MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Badges);
        // A reward of an earlier event waits.
        typeof(WeeklyEventManager).GetField("eventIdForGiveReward", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(Manager, Manager.EventData.CurrentEventId - 1);
        // A pending reward id from an earlier event makes the manager want to show the reward
        // menu.
        Assert.True(Manager.NeedShowRewardMenu);
        // Position 2 maps to a reward of 2000 coins and 20 badges.
        MenuManager.Instance.Present<WeeklyEventRewardMenu>(m => m.Init(2));
        var menu = Menu<WeeklyEventRewardMenu>();
        Assert.Equal("Coins: 2000\nBadges: 20", Get<TextV2>(Get<RewardPanel>(menu, "rewardPanel"), "text").text);
        Assert.True(Host.RunUntil(() => Active(Get<Button>(menu, "buttonOk"))));

        Get<Button>(menu, "buttonOk").onClick.Invoke();
        // OK credits both currencies, clears the pending reward and closes the menu.
        Assert.Equal(startCoins + 2000, Coins);
        Assert.Equal(badges + 20, MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Badges));
        Assert.False(Manager.NeedShowRewardMenu);
        Assert.False(menu.IsShowing);
        MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Badges, 20);
    }
}
