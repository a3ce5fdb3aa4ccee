/*
 * Checks the wallet and related state on the shared "Game" fixture. The tests cover adding and
 * removing currency with change events, stashed currency paid out on a scene change, the timed
 * spins refill, save and load round trips, clamping and overdraw, the spins refill configured only
 * once, QuestReward parsing and cloning, and what a rank rise unlocks. SceneWiring.LoadWithSaved
 * reloads the game from an edited copy of its save, and tests restore the shared state they
 * change.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Ntp;
using SaveGame;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class StateTests
{
    static MoneyManager Money => MoneyManager.Instance;
    static int Coins => Money.CurrencyAmount(InGameCurrencies.Coins);
    static int Spins => Money.CurrencyAmount(InGameCurrencies.Spins);

    public StateTests(GameFixture fixture) { }

    [Fact]
    public void CurrenciesChangeStashOnSceneChangeRefillSpinsAndSurviveSaveLoad()
    {
        int coins = Coins;
        var deltas = new List<int>();
        // The delegate records every coin delta so the order and sizes of change events can be
        // checked.
        MoneyManager.ChangedDelegate onCoins = (current, delta) => deltas.Add(delta);
        Money.CurrencyChanged[InGameCurrencies.Coins] += onCoins;
        try
        {
            Money.AddCurrency(InGameCurrencies.Coins, 100);
            Money.RemoveCurrency(InGameCurrencies.Coins, 30);
            Assert.Equal(coins + 70, Coins);
            Money.AddCurrencyToStash(InGameCurrencies.Coins, 50);
            // Stashed currency is held back, so the balance does not move yet.
            Assert.Equal(coins + 70, Coins);
            // Setting the scene controller to its own value counts as a scene change and pays out
            // the stash.
            Game.Instance.SceneController = Game.Instance.SceneController;
            Assert.Equal(coins + 120, Coins);
            // The stash payout arrives as one more change event of +50, after the +100 and -30.
            Assert.Equal(new[] { 100, -30, 50 }, deltas);
        }
        finally
        {
            Money.CurrencyChanged[InGameCurrencies.Coins] -= onCoins;
        }

        // With no saved claim time the refill counts as just claimed.
        SceneWiring.LoadWithSaved(save => save.Remove("RestoreCurrency.Spins.lastClaimTime"));
        int spins = Spins;
        var cooldown = TimeBoxes.Instance.DurationSpinsRestore;
        // One minute short of the refill cooldown, the spin count is still unchanged.
        NtpClock.Advance(cooldown - TimeSpan.FromMinutes(1));
        Host.RunFrame();
        Assert.Equal(spins, Spins);
        NtpClock.Advance(TimeSpan.FromMinutes(1));
        Host.RunFrame();
        // The last minute completes the cooldown, and the refill adds SpinsRestoreAmount spins.
        Assert.Equal(spins + TimeBoxes.Instance.SpinsRestoreAmount, Spins);

        SaveGameService.Instance.Save();
        // These changes happen after the save, so Load must discard them and bring back the saved
        // balances.
        Money.AddCurrency(InGameCurrencies.Coins, 5);
        Money.RemoveCurrency(InGameCurrencies.Spins, 1);
        SaveGameService.Instance.Load();
        Assert.Equal(coins + 120, Coins);
        Assert.Equal(spins + TimeBoxes.Instance.SpinsRestoreAmount, Spins);
    }

    [Fact]
    public void AddClampsAtInt32MaxAndRemovingMoreThanHeldThrows()
    {
        int coins = Coins, lastDelta = 0;
        MoneyManager.ChangedDelegate onCoins = (current, delta) => lastDelta = delta;
        Money.CurrencyChanged[InGameCurrencies.Coins] += onCoins;
        try
        {
            Money.AddCurrency(InGameCurrencies.Coins, int.MaxValue);
            Assert.Equal(int.MaxValue, Coins);
            // The addition stops at int.MaxValue instead of overflowing, and the reported delta is
            // only what was really added. For example, holding 1000 coins gives a delta of
            // int.MaxValue - 1000.
            Assert.Equal(int.MaxValue - coins, lastDelta);
        }
        finally
        {
            Money.CurrencyChanged[InGameCurrencies.Coins] -= onCoins;
            // Removes exactly the clamped amount that was added, so the starting balance comes
            // back.
            Money.RemoveCurrency(InGameCurrencies.Coins, int.MaxValue - coins);
        }
        // Removing one coin more than is held throws and leaves the balance untouched.
        Assert.Throws<InvalidOperationException>(() => Money.RemoveCurrency(InGameCurrencies.Coins, coins + 1));
        Assert.Equal(coins, Coins);
    }

    [Fact]
    public void SpinsRefillConfigSetTwiceThrows()
    {
        var restore = Money.GetRestoreCurrency(InGameCurrencies.Spins);
        // The spins refill is already configured by the time tests run, so any further setup call
        // throws.
        Assert.Throws<Exception>(() => restore.SetupConfigValues(TimeSpan.FromHours(1), 1));
    }

    /// <summary>
    /// The three cases are an empty string, a name the parser rejects and an amount that is not a
    /// number.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("Gold:5")]
    [InlineData("Coins:x")]
    public void QuestRewardParseThrowsOnTextItCannotRead(string text)
    {
        Assert.ThrowsAny<Exception>(() => QuestReward.Parse(text));
    }

    [Fact]
    public void QuestRewardGivesCurrenciesAndItemsAndClonesDeeply()
    {
        // Coins appear twice, and the entries add up: 15 + 5 gives the 20 coins checked below.
        var reward = QuestReward.Parse("Coins:15,Medkit:2,Coins:5");
        var clone = reward.Clone();
        // Emptying the original's lists after cloning shows the clone holds its own copies of
        // them.
        reward.Items.Clear();
        reward.Currencies.Clear();
        int coins = Coins, medkits = UnitsManager.Instance.GetUnitCount(CreatureTemplate.CreatureType.Medkit);

        clone.Give(true);
        Assert.Equal(coins + 20, Coins);
        Assert.Equal(medkits + 2, UnitsManager.Instance.GetUnitCount(CreatureTemplate.CreatureType.Medkit));
        // Takes back what the clone gave, so the shared wallet and unit counts stay as later tests
        // expect.
        Money.RemoveCurrency(InGameCurrencies.Coins, 20);
        UnitsManager.Instance.AddUnit(CreatureTemplate.CreatureType.Medkit, -2);
    }

    [Fact]
    public void RankRiseMakesABadgeUnitBuyableAndLatchesTheBadgeBar()
    {
        int level = RankStorage.Instance.PlayerLevel;
        // Reloads at rank 3 with the badge bar cleared, so the rank rise below starts from a known
        // state.
        SceneWiring.LoadWithSaved(s => { s["BadgeBar.NeedShowBar"] = false; s["RankStorage.level"] = 3; });
        try
        {
            Assert.False(BadgeBarShowingController.Instance.NeedShowBadgeBar);
            // Rising one rank must make the Sniper buyable and set the badge bar flag again.
            RankStorage.Instance.AddLevel();
            Assert.Contains(UnitsManager.Instance.UnitsCanBeBoughtForInGameCurrency, u => u.UnitId == CreatureTemplate.CreatureType.Sniper);
            Assert.True(BadgeBarShowingController.Instance.NeedShowBadgeBar);
        }
        finally
        {
            // Reloads with the original level so the rank change does not leak into other tests.
            SceneWiring.LoadWithSaved(s => s["RankStorage.level"] = level);
        }
    }
}
