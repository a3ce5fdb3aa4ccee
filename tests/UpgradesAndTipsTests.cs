/*
 * Unit tests for battle item upgrades and gameplay tips, run against the shared "Game" collection
 * so they reuse the game singletons. The upgrade tests read the level, coin balance, cost and next
 * healing value for the Medkit first, then check each of them after calling Upgrade. The config
 * test edits the shipped JSON so it no longer fits, expects the loader to refuse it, and then
 * reloads the shipped text. The tip tests draw many tips under a fixed seed to check the
 * weighting, and check the cases where no tip comes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static BattleItemUpgradeManager;

[Collection("Game")]
public class UpgradesAndTipsTests
{
    const CreatureTemplate.CreatureType Medkit = CreatureTemplate.CreatureType.Medkit;
    static BattleItemUpgradeManager Upgrades => BattleItemUpgradeManager.Instance;
    /// <summary>
    /// Reads the balance again on each access, so reading it before and after a call measures what
    /// that call changed.
    /// </summary>
    static int Coins => MoneyManager.Instance.CurrencyAmount(InGameCurrencies.Coins);

    public UpgradesAndTipsTests(GameFixture fixture) { }

    [Fact]
    public void UpgradeTakesTheCostRaisesTheLevelAndItsParametersAndSurvivesSaveLoad()
    {
        SceneWiring.KeepingTheSave(() =>
        {
            // With the bus at its max level, the bus level can't be what blocks the upgrade, and
            // the added coins are meant to cover the cost.
            BusManager.Instance.Level = BusManager.Instance.MaxLevel;
            MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, 10000);
            // Taken before the upgrade. Afterwards the balance must equal coins minus cost, the
            // level must be one higher, and the healing value must be what GetNextParameterValue
            // reported.
            int level = Upgrades.GetCurrentLevel(Medkit), coins = Coins, cost = Upgrades.GetUpgradeCost(Medkit);
            float next = Upgrades.GetNextParameterValue(Medkit, UpgradeType.Healing);
            Assert.True(Upgrades.HasResourcesForBattleItemUpgrade(Medkit));

            Upgrades.Upgrade(Medkit);

            Assert.Equal(coins - cost, Coins);
            Assert.Equal(level + 1, Upgrades.GetCurrentLevel(Medkit));
            Assert.Equal(next, Upgrades.GetParameterValue(Medkit, UpgradeType.Healing));
            // Saving and then loading must bring back the raised level, not the level before the
            // upgrade.
            SaveGame.SaveGameService.Instance.Save();
            SaveGame.SaveGameService.Instance.Load();
            Assert.Equal(level + 1, Upgrades.GetCurrentLevel(Medkit));
        });
    }

    [Fact]
    public void UpgradeIsBlockedByTheBusLevelWithoutCoinsAndAtMaxLevel()
    {
        SceneWiring.KeepingTheSave(() =>
        {
            // A bus level equal to the item's current level blocks the upgrade, so even with a
            // large balance the resources check fails.
            BusManager.Instance.Level = Upgrades.GetCurrentLevel(Medkit);
            MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, 100000);
            Assert.True(Upgrades.NeedNewBusLevelToUpgrade(Medkit));
            Assert.False(Upgrades.HasResourcesForBattleItemUpgrade(Medkit));

            BusManager.Instance.Level = BusManager.Instance.MaxLevel;
            // Removing the whole current balance leaves zero coins, so only the money can block
            // the upgrade here.
            MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, Coins);
            Assert.False(Upgrades.HasResourcesForBattleItemUpgrade(Medkit));

            MoneyManager.Instance.AddCurrency(InGameCurrencies.Coins, 100000);
            // Upgrades one step at a time until IsMaxLevelReached stops the loop, so the item ends
            // at its max level.
            while (!Upgrades.IsMaxLevelReached(Medkit))
                Upgrades.Upgrade(Medkit);
            Assert.False(Upgrades.HasResourcesForBattleItemUpgrade(Medkit));
            // At max level the next value equals the current one, and one more Upgrade throws.
            Assert.Equal(Upgrades.GetParameterValue(Medkit, UpgradeType.Healing), Upgrades.GetNextParameterValue(Medkit, UpgradeType.Healing));
            Assert.Throws<InvalidOperationException>(() => Upgrades.Upgrade(Medkit));
        });
    }

    [Theory]
    [InlineData("upgCost_Medkit", null, "100,200,400,800")]
    [InlineData("itemUpg_Barrel", "Explosive", "50,60,70,80,90")]
    public void LoadRejectsListsThatDoNotFitTheBusMaxLevel(string key, string upgrade, string values)
    {
        // The unedited config text is kept so the finally block can restore it for later tests.
        string shipped = Resources.Load<TextAsset>("config").text;
        var config = JObject.Parse(shipped);
        // A null upgrade name replaces a top-level key, and a non-null one replaces a field nested
        // under that key.
        if (upgrade == null)
            config[key] = values;
        else
            config[key][upgrade] = values;
        var readers = new CommonReader[] { Upgrades };
        try
        {
            // Loading a list whose length doesn't fit the bus max level must throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => ConfigAndDateLoader.Instance.Load(config.ToString(), readers));
        }
        finally
        {
            // Reloads the shipped config even if the assertion failed, so the edited lists never
            // reach other tests.
            ConfigAndDateLoader.Instance.Load(shipped, readers);
        }
    }

    [Fact]
    public void TipIsDrawnByWeightAmongTheContextsTips()
    {
        // A fixed seed makes the 400 draws repeat exactly on every run.
        UnityEngine.Random.InitState(7);
        var tips = Enumerable.Range(0, 400).Select(i => TipsManager.Instance.GetTipId("map")).ToList();

        Assert.Equal(new[] { "tip.1", "tip.2" }, tips.Distinct().OrderBy(t => t));
        // The window of 260 to 340 is centred on 300 of 400 draws, so tip.1 should come up about
        // three times in four.
        Assert.InRange(tips.Count(t => t == "tip.1"), 260, 340);
        Assert.Equal("tip.3", TipsManager.Instance.GetTipId("battle"));
    }

    [Fact]
    public void NoTipWhenTipsAreOffOrNoneHasTheContextAndAnEntryLackingAFieldIsSkipped()
    {
        var lacking = new Dictionary<string, object> { { "level", "1" }, { "context", "shop" } };
        // An entry holding only a level and a context is rejected, which leaves the shop context
        // with no tip.
        Assert.False(TipsManager.Instance.LoadItem("tip_9", lacking));
        Assert.Null(TipsManager.Instance.GetTipId("shop"));

        // The setting is switched back on in finally, so a failed assertion can't leave tips off
        // for other tests.
        var settings = Settings.Instance.LocalSave;
        settings.IsTipsEnabled = false;
        try
        {
            Assert.Null(TipsManager.Instance.GetTipId("map"));
        }
        finally
        {
            settings.IsTipsEnabled = true;
        }
    }
}
