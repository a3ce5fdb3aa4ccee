/*
 * Store and purchase checks. StoreFake is driven through host time (RunFor, RunUntil), and its
 * events are collected into local lists. PurchaseSuccessful is checked through currency and unit
 * counts, which that fact takes back at its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Billing;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class BillingTests
{
    static int Amount(InGameCurrencies currency) => MoneyManager.Instance.CurrencyAmount(currency);

    public BillingTests(GameFixture fixture) { }

    [Fact]
    public void FakeStoreGivesPricesAfterASecondThenPurchasesAndRestores()
    {
        var inApps = InAppFactory.InApps();
        // Every ProductId has one in-app, in enum order, and together they use 16 distinct shop
        // ids.
        Assert.Equal(Enum.GetValues<ProductId>(), inApps.Select(a => a.ProductId));
        Assert.Equal(16, inApps.Select(a => a.ShopProductId).Distinct().Count());

        var store = new StoreFake(inApps);
        var prices = new Dictionary<string, string>();
        var purchased = new List<string>();
        bool restored = false;
        store.ProductInfoReceived += (id, price) => prices[id] = price;
        store.ItemPurchased += (id, transaction) => purchased.Add(id);
        store.RestorePurchasesFinished += () => restored = true;

        store.RequestPrices(inApps.Select(a => a.ShopProductId).ToArray(), inApps.Select(a => a.IsConsumable).ToArray());
        // Prices come only after about one second: none after 0.9 s, and all 16 after 1.1 s, each
        // equal to the in-app's PriceString and ending in roubles.
        Host.RunFor(0.9f);
        Assert.Empty(prices);
        Host.RunFor(0.2f);
        Assert.Equal(16, prices.Count);
        Assert.All(inApps, a => Assert.Equal(a.PriceString, prices[a.ShopProductId]));
        Assert.All(prices.Values, p => Assert.EndsWith("₽", p));

        string swat = inApps.Single(a => a.ProductId == ProductId.SwatShopBundle).ShopProductId;
        store.RequestPayment(swat);
        // The purchase arrives later, so frames run until it does, with a limit of 2 seconds.
        Assert.True(Host.RunUntil(() => purchased.Count == 1, timeoutSeconds: 2));
        Assert.Equal(swat, purchased[0]);

        // Every product is consumable, so a restore reports none of them.
        store.RestorePurchases();
        Assert.True(Host.RunUntil(() => restored, timeoutSeconds: 2));
        Assert.Single(purchased);
    }

    [Fact]
    public void FakeStoreReplaysARecordedFailedPurchaseOnce()
    {
        string coinPack = InAppFactory.InApps().Single(a => a.ProductId == ProductId.CoinPack1).ShopProductId;
        // Building the store consumes the failed purchase id in the local save at once and replays
        // it as an ItemPurchased within 0.2 s. A second store finds nothing to replay, so the list
        // stays at one.
        Settings.Instance.LocalSave.FailedIAPID = coinPack;
        var store = new StoreFake(InAppFactory.InApps());
        Assert.Null(Settings.Instance.LocalSave.FailedIAPID);
        var purchased = new List<string>();
        store.ItemPurchased += (id, transaction) => purchased.Add(id);
        Host.RunFor(0.2f);
        Assert.Equal(new[] { coinPack }, purchased);

        new StoreFake(InAppFactory.InApps()).ItemPurchased += (id, transaction) => purchased.Add(id);
        Host.RunFor(0.2f);
        Assert.Single(purchased);
    }

    [Fact]
    public void PurchaseSuccessfulGivesWhatTheShopGives()
    {
        var inApps = InAppFactory.InApps().ToDictionary(a => a.ProductId);
        int coins = Amount(InGameCurrencies.Coins);
        int medkits = UnitsManager.Instance.GetUnitCount(CreatureTemplate.CreatureType.Medkit);

        // CoinPack2 gives 1500 coins, CoinsShopBundle5 gives 2500 more, and that bundle is then
        // marked bought.
        inApps[ProductId.CoinPack2].PurchaseSuccessful();
        Assert.Equal(coins + 1500, Amount(InGameCurrencies.Coins));

        // Supply pack 3 holds 10 of the configured supply pack (Medkit:1,Barrel:1).
        inApps[ProductId.SupplyPack3].PurchaseSuccessful();
        Assert.Equal(medkits + 10, UnitsManager.Instance.GetUnitCount(CreatureTemplate.CreatureType.Medkit));

        inApps[ProductId.CoinsShopBundle5].PurchaseSuccessful();
        Assert.Equal(coins + 1500 + 2500, Amount(InGameCurrencies.Coins));
        Assert.True(Shop.Instance.IsShopBundleBought(Shop.ShopBundleType.CoinsBundle5));

        // Taking back the 4000 coins and the 10 medkits and barrels restores the counts for later
        // facts in the shared save.
        MoneyManager.Instance.RemoveCurrency(InGameCurrencies.Coins, 4000);
        UnitsManager.Instance.AddUnit(CreatureTemplate.CreatureType.Medkit, -10);
        UnitsManager.Instance.AddUnit(CreatureTemplate.CreatureType.Barrel, -10);
    }

    [Fact]
    public void PackInfoGivesAmountsDiscountsAndIds()
    {
        var supply = InAppUtils.SupplyPacksInfo;
        var coins = InAppUtils.CoinPacksInfo;
        // Pack indices are zero-based, so index 2 of the supply packs is SupplyPack3. Each pack
        // info accepts only ids of its own family.
        Assert.Equal(ProductId.SupplyPack3, supply.GetProductId(2));
        Assert.Equal(25, supply.GetAmount(ProductId.SupplyPack4));
        Assert.Equal(-33, supply.GetDiscount(ProductId.SupplyPack3));
        Assert.True(supply.IsValidProductId(ProductId.SupplyPack4));
        Assert.False(supply.IsValidProductId(ProductId.CoinPack1));
        Assert.Equal(ChestPlace.ChestType.Pack, supply.ChestType);

        Assert.Equal(ProductId.CoinPack1, coins.GetProductId(0));
        Assert.Equal(10000, coins.GetAmount(ProductId.CoinPack4));
        Assert.False(coins.IsValidProductId(ProductId.StarterPack));
        Assert.Equal(ChestPlace.ChestType.Coins, coins.ChestType);

        Assert.Equal("100 500", new InAppMyLocalInApp(ProductId.StarterPack, "local").PriceString);
    }
}
