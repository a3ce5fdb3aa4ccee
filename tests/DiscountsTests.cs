/*
 * Discount scheduling checks. Each scheduling fact loads a save with the discount keys stripped,
 * the bought bundles set and rank 3. It then moves the NTP clock and runs frames to drive
 * DiscountsManager, and the earlier save is loaded back afterwards. The config loader is checked
 * separately on a small dictionary: it must load first, then one key is broken at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Ntp;
using SaveGame;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class DiscountsTests
{
    static DiscountsManager M => DiscountsManager.Instance;

    public DiscountsTests(GameFixture fixture) { }

    // Runs the test from a reset discount state (rank 3, so units can be bought with coins), then
    // loads back the save as it was before.
    static void FromResetState(Action test, params string[] bought)
    {
        SceneWiring.KeepingTheSave(() =>
        {
            SceneWiring.LoadWithSaved(save =>
            {
                // With every DiscountManager. key removed, the manager starts without history, so
                // the start sequence begins again at its first entry.
                foreach (var key in save.Properties().Select(p => p.Name).Where(k => k.StartsWith("DiscountManager.")).ToList())
                    save.Remove(key);
                save["Shop.bought"] = new JArray(bought);
                save["Shop.activated"] = new JArray();
                save["RankStorage.level"] = 3;
            });
            test();
        });
    }

    /// <summary>
    /// The clock moves before the frame, so that frame's update sees the new time.
    /// </summary>
    static void Run(TimeSpan time)
    {
        NtpClock.Advance(time);
        Host.RunFrame();
    }

    /// <summary>
    /// Joins the current discount's JSON, both shown-id lists and the cooldown end into one string,
    /// then saves and loads. An equal string means each of these is persisted.
    /// </summary>
    static void SurvivesSaveLoad()
    {
        Func<string> state = () => string.Join("|", M.CurrentDiscount?.CreateJObject().ToString(),
            string.Join(",", M.ShowedDiscountsIds_All), string.Join(",", M.ShowedDiscountsIds_CurrentIteration), M.CooldownCompleteDate);
        string saved = state();
        SaveGameService.Instance.Save();
        SaveGameService.Instance.Load();
        Assert.Equal(saved, state());
    }

    [Fact]
    public void StartSequenceInOrderThenRandomIterationsWithCooldowns()
    {
        FromResetState(() =>
        {
            // The save's load starts the first discount of the start sequence.
            var bundle = Assert.IsType<DiscountShopBundle>(M.CurrentDiscount.Element);
            Assert.Equal(Shop.ShopBundleType.Starter, bundle.Bundle);
            Assert.Contains(Shop.ShopBundleType.Starter, Shop.Instance.Wired<HashSet<Shop.ShopBundleType>>("activated"));
            Assert.Equal(new[] { 1 }, M.ShowedDiscountsIds_All);
            var end = M.CurrentDiscount.ExpectedEnd;

            // The first discount lasts one day: it is still on a minute before the end and gone at
            // the end. A 4-hour cooldown then runs from its expected end, not from the frame that
            // noticed it.
            Run(TimeSpan.FromDays(1) - TimeSpan.FromMinutes(1));
            Assert.NotNull(M.CurrentDiscount);
            Run(TimeSpan.FromMinutes(1));
            Assert.Null(M.CurrentDiscount);
            Assert.Equal(end + TimeSpan.FromHours(4), M.CooldownCompleteDate);
            Run(TimeSpan.FromHours(4) - TimeSpan.FromMinutes(1));
            Assert.Null(M.CurrentDiscount);
            Run(TimeSpan.FromMinutes(1));

            // Discount 2 targets a unit bought with coins, 30% off, so a price of 100 becomes 70.
            var unit = Assert.IsType<DiscountCoinsUnit>(M.CurrentDiscount.Element);
            Assert.Equal(InGameCurrencies.Coins, UnitsManager.Instance.GetCreature(unit.Target).BuyCondition.Currency);
            Assert.Equal(new[] { 1, 2 }, M.ShowedDiscountsIds_All);
            Assert.Equal("-30%", M.DiscountPercentText);
            Assert.Equal(70, M.CurrentDiscount.ApplyToPrice(100));
            SurvivesSaveLoad();

            // Ending a discount early starts the 4-hour cooldown from now.
            var now = NtpClock.UtcNow;
            M.RemoveCurrentDiscount();
            Assert.Null(M.CurrentDiscount);
            Assert.Equal(now + TimeSpan.FromHours(4), M.CooldownCompleteDate);
            SurvivesSaveLoad();

            // Random sequence: each of 3, 4, 5 once, then a new iteration.
            var shown = new List<int>();
            // Each 8-hour step passes the cooldown. Ids 3, 4 and 5 appear once each in some order,
            // then the fourth pick starts a new iteration that holds only its id, while the
            // all-time list keeps 1 to 5.
            for (int i = 0; i < 4; i++)
            {
                Run(TimeSpan.FromHours(8));
                shown.Add(M.ShowedDiscountsIds_CurrentIteration.Last());
                M.RemoveCurrentDiscount();
            }
            Assert.Equal(new[] { 3, 4, 5 }, shown.Take(3).OrderBy(id => id));
            Assert.Equal(new[] { shown[3] }, M.ShowedDiscountsIds_CurrentIteration);
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, M.ShowedDiscountsIds_All.OrderBy(id => id));
        });
    }

    [Fact]
    public void BoughtBundleDiscountIsNotOffered()
    {
        FromResetState(() =>
        {
            // With Starter already bought, its discount 1 is skipped, and discount 2 is the first
            // one offered.
            Assert.IsType<DiscountCoinsUnit>(M.CurrentDiscount.Element);
            Assert.Equal(new[] { 2 }, M.ShowedDiscountsIds_All);
        }, nameof(Shop.ShopBundleType.Starter));
    }

    /// <summary>
    /// Starts from a minimal config of one essence with one ShopBundle element, which must load to
    /// one discount, so each edit alone is what makes the load throw. Assert.Throws matches T
    /// exactly, not its subclasses.
    /// </summary>
    static void LoadFails<T>(Action<Dictionary<string, object>> edit) where T : Exception
    {
        var dict = new Dictionary<string, object>
        {
            ["discount_startSequence"] = "1",
            ["discount_essence_1_duration"] = "01:00:00",
            ["discount_essence_1_cooldownOnComplete"] = "01:00:00",
            ["discount_essence_1_weight"] = "1",
            ["discount_essence_1_element_1_type"] = "ShopBundle",
            ["discount_essence_1_element_1_packName"] = "Swat",
            ["discount_essence_1_element_1_discount"] = "30",
            ["discount_essence_1_element_1_weight"] = "1",
        };
        Assert.Single(new DiscountsConfigLoader().Load(dict, Discount.Sequence.Start).Discounts);
        edit(dict);
        Assert.Throws<T>(() => new DiscountsConfigLoader().Load(dict, Discount.Sequence.Start));
    }

    [Fact]
    public void ConfigWithMissingKeyDuplicateIdEmptyEssenceOrBadIdsThrows()
    {
        LoadFails<Exception>(d => d.Remove("discount_startSequence"));
        // A missing weight must throw KeyNotFoundException itself; every other case must throw the
        // plain Exception type.
        LoadFails<KeyNotFoundException>(d => d.Remove("discount_essence_1_weight"));
        LoadFails<Exception>(d => d.Remove("discount_essence_1_element_1_discount"));
        // "1 1" repeats an id, and "1 x" holds a non-numeric id.
        LoadFails<Exception>(d => d["discount_startSequence"] = "1 1");
        LoadFails<Exception>(d => d.Remove("discount_essence_1_element_1_type"));
        LoadFails<Exception>(d => d["discount_startSequence"] = "1 x");
    }
}
